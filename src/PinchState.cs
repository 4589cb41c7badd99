/*
 * States PincherController reads each physics step to move or hold grip.
 */
using UnityEngine;

public enum PinchState
{
    Closing,
    Opening,
    Fixed
}
