/*
 * Two-valued state, Stick or Unstick; Stick is the default zero value.
 */
using UnityEngine;

public enum VacuumState
{
    Stick,
    Unstick
}
