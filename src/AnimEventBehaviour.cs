using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0649

/// <summary>
/// Extended behaviours for animation event triggering. Not concrete.
/// </summary>
[AddComponentMenu("")]
public class AnimEventBehaviour : MonoBehaviour
{
    /// <summary>
    /// Trigger to run.
    /// </summary>
    public string trigger;
    
    /// <summary>
    /// Animator to use for handling the events.
    /// </summary>
    public Animator animator;

    private int? _triggerHash;
    private bool _randomInitialized;
    private float? _totalRandomWeight;
    
    [Serializable]
    public struct RandomTrigger
    {
        public string trigger;
        public float weight;
    }
    
    /// <summary>
    /// Triggers to execute, chosen at random by weight.
    /// </summary>
    public List<RandomTrigger> randomTrigger = new List<RandomTrigger>();
    
    private List<int?> _triggerHashes;

    /// <summary>
    /// Play the trigger.
    /// </summary>
    protected void PlayTrigger()
    {
        var hash = ChooseTrigger();

        if (hash != null)
        {
            animator.SetTrigger(hash.Value);
        }
    }
    
    /// <summary>
    /// Clear all possible triggers.
    /// </summary>
    protected void ClearTriggers()
    {
        // With a fixed trigger, only that one is reset. Otherwise every random trigger is reset,
        // by cached hash when present and by name when not.
        if (!string.IsNullOrEmpty(trigger))
        {
            var clearHash = ChooseTrigger();
            if (clearHash != null)
                animator.ResetTrigger(clearHash.Value);
        }
        else if (animator != null)
        {
            for (var i = 0; i < randomTrigger.Count; i++)
            {
                // _triggerHashes stays null until a random trigger has been chosen once.
                var hash = _triggerHashes?[i];
                if (hash != null)
                    animator.ResetTrigger(hash.Value);
                else
                    animator.ResetTrigger(randomTrigger[i].trigger);
            }
        }
    }
    
    /// <summary>
    /// Choose a trigger.
    /// </summary>
    private int? ChooseTrigger()
    {
        animator = animator.Unwrap() ?? GetComponent<Animator>();
        if (animator == null) return null;

        // A named trigger takes precedence over the random list.
        if (!string.IsNullOrEmpty(this.trigger))
        {
            return _triggerHash ?? (_triggerHash = Animator.StringToHash(this.trigger));
        }

        return ChooseRandomTrigger();
    }

    /// <summary>
    /// At random, choose a trigger.
    /// </summary>
    private int? ChooseRandomTrigger()
    {
        if (randomTrigger.Count == 0)
            return null;

        if (!_randomInitialized)
            InitRandomTriggers();

        var total = 0f;
        // Example: weights 1 and 3 give a total of 4. A needle of 0.5 picks the first and 2.5
        // picks the second.
        var needle = UnityEngine.Random.Range(0, _totalRandomWeight.Value);
        int i;
        
        // The last entry is never tested. It is chosen whenever the earlier cumulative weights
        // stay below the needle.
        for (i = 0; i + 1 < randomTrigger.Count; i++) // Use last one as a fallback anyway
        {
            total += randomTrigger[i].weight;
            if (total >= needle) 
            {
                break;
            }
        }
        
        var resultRandomTrigger = randomTrigger[i];
        var resultHash = _triggerHashes[i];

        if (resultHash == null)
        {
            resultHash = Animator.StringToHash(resultRandomTrigger.trigger);
            _triggerHashes[i] = resultHash;
        }

        return resultHash;
    }
    
    /// <summary>
    /// Initialize defaults for computing random triggers.
    /// </summary>
    private void InitRandomTriggers()
    {
        // Hashes start null and are filled on first selection. The total weight is summed once
        // here.
        _triggerHashes = new List<int?>(randomTrigger.Capacity);
        while (_triggerHashes.Count < randomTrigger.Count)
            _triggerHashes.Add(null);
        
        _totalRandomWeight = 0f;
        foreach (RandomTrigger rt in randomTrigger)
        {
            _totalRandomWeight += rt.weight;
        }
        _randomInitialized = true;
    }
}
