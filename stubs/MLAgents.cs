// Stand-in for Unity ML-Agents (Agent, VectorSensor, ActionBuffers, ActionSegment): its trainer
// can't run here. EngineHost.RunFrame steps each active agent as ML-Agents does, with the actions
// taken from Heuristic; the host reads what the step produced.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        internal readonly List<float> observations = new List<float>();
        public void AddObservation(float observation) => observations.Add(observation);
        public void AddObservation(int observation) => observations.Add(observation);
        public void AddObservation(bool observation) => observations.Add(observation ? 1f : 0f);
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSegment<T> where T : struct
    {
        readonly T[] array;
        public ActionSegment(T[] array) { this.array = array; }
        public int Length => array.Length;
        public T this[int index] { get => array[index]; set => array[index] = value; }
    }

    public struct ActionBuffers
    {
        public ActionSegment<float> ContinuousActions { get; }
        public ActionBuffers(float[] continuousActions) { ContinuousActions = new ActionSegment<float>(continuousActions); }
    }
}

namespace Unity.MLAgents
{
    using Unity.MLAgents.Actuators;
    using Unity.MLAgents.Sensors;

    public class Agent : MonoBehaviour
    {
        // Set by the scene, as the behaviour parameters set it in the engine.
        public int ContinuousActionSize;
        // Steps after which an episode is ended by the host; 0 for none.
        public int MaxStep;
        // What the last step produced, for the host.
        public float[] LastObservations { get; private set; }
        public float[] LastActions { get; private set; }
        public float LastReward { get; private set; }
        public float CumulativeReward { get; private set; }
        public int CompletedEpisodes { get; private set; }
        public int StepCount { get; private set; }
        bool episode_begun;
        int episode_steps;
        float step_reward;

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void SetReward(float reward) => step_reward = reward;

        // Each call ends an episode: in the engine the next one begins at once, so a second call
        // in the same step ends an empty one.
        public void EndEpisode()
        {
            episode_begun = false;
            CompletedEpisodes++;
        }

        internal override void on_awake() => Initialize();

        // OnEpisodeBegin before the first step and after each EndEpisode, then observations,
        // actions from Heuristic, and OnActionReceived.
        internal void step()
        {
            if (!episode_begun)
            {
                episode_begun = true;
                CumulativeReward = 0;
                episode_steps = 0;
                OnEpisodeBegin();
            }
            var sensor = new VectorSensor();
            CollectObservations(sensor);
            LastObservations = sensor.observations.ToArray();
            var actions = new ActionBuffers(new float[ContinuousActionSize]);
            Heuristic(in actions);
            LastActions = new float[ContinuousActionSize];
            for (int i = 0; i < ContinuousActionSize; i++) LastActions[i] = actions.ContinuousActions[i];
            step_reward = 0;
            OnActionReceived(actions);
            LastReward = step_reward;
            CumulativeReward += step_reward;
            StepCount++;
            if (episode_begun && ++episode_steps == MaxStep) EndEpisode();
        }
    }
}
