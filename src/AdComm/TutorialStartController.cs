/*
 * Drives one Fungus-flowchart tutorial. Init skips a tutorial whose name is already in
 * CompletedTutorials, resumes from a saved checkpoint, or watches StartConditions and
 * DisableConditions through the condition service. If the start conditions fire first, the
 * tutorial is enqueued on the parent FTUEController, which later calls BeginTutorial. If the
 * disable conditions fire first, the GameObject is deactivated. During play, OnConditionStep saves
 * "name,block,index" into model.TutorialCheckpoint, and OnComplete records the name as completed.
 * Each stage is published on MessageBroker as a TutorialEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using Fungus;
using FullInspector;
using UniRx;
using UnityEngine;
using ConditionModel = AdComm.ConditionModel;
using AdcommCondition = AdComm.Extension.Fungus.AdcommCondition;

namespace AdComm
{
    [RequireComponent(typeof(Flowchart))]
    public class TutorialStartController : BaseBehavior
    {
        public struct TutorialEvent
        {
            public string Description { get; set; }
            public EventStatus Status;
            public string TutorialId;
            public string Checkpoint;
            public int Step;

            public enum EventStatus
            {
                Start,
                Checkpoint,
                Complete
            }
        }

        public bool DontResumeOnRestart = false;
        public bool SimultaneousStartConditions = false;
        public bool SimultaneousDisableConditions = false;
        public ConditionModel[] StartConditions;
        public ConditionModel[] DisableConditions;
        public List<GameObject> FTUEModalExceptionList;
        public List<TutorialStartController> TutorialsToDisableOnThisStarting;
        public List<FTUEController.FlagKeyValueItem> FlagsInTutorial;

        [Inject] private GameModel model;
        [Inject] private IConditionService conditionService;
        private Flowchart flowchart;
        private FTUEController ftueController;
        private IDisposable disableConditionDisposable = Disposable.Empty;

        public void Init()
        {
            // A non-null model means injection already ran, so calling Init again does nothing.
            if (model != null)
            {
                return;
            }

            this.Inject();

            flowchart = GetComponent<Flowchart>();
            ftueController = GetComponentInParent<FTUEController>();

            // A completed tutorial is deactivated and sets up no monitoring.
            if (model.CompletedTutorials.Contains(name))
            {
                gameObject.SetActive(false);
                return;
            }

            // hide all the FTUE image pointers on init
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

            // The checkpoint has the form "name,block,index". The trailing comma keeps the
            // tutorial "Intro" from matching a checkpoint saved by "Intro2".
            if (model.TutorialCheckpoint.StartsWith($"{name},"))
            {
                // Resuming happens only when there are no disable conditions or they are currently
                // false. Otherwise the code falls through, and the check below deactivates the
                // tutorial.
                if (DisableConditions.Length == 0 || !conditionService.CheckConditions(DisableConditions))
                {
                    var tutorialCheckpoints = model.TutorialCheckpoint.Split(',');
                    // For example, "Intro,Main,3" resumes block "Main" at command index 3. A
                    // non-numeric third part makes Convert.ToInt32 throw.
                    ContinueTutorial(tutorialCheckpoints[1], Convert.ToInt32(tutorialCheckpoints[2]));
                    return;    
                }
            }

            IObservable<Unit> enableConditions;
            if (SimultaneousStartConditions)
            {
                enableConditions = conditionService.MonitorConditionsSimultaneous(StartConditions);
            }
            else
            {
                enableConditions = conditionService.MonitorConditions(StartConditions);
            }

            // With no disable conditions this stream never emits, so the start subscription is
            // never cut short.
            IObservable<Unit> disableConditions = Observable.Never<Unit>();

            if (DisableConditions.Length > 0)
            {
                // if disable conditions are true from the get go, deactivate this tutorial
                if (conditionService.CheckConditions(DisableConditions))
                {
                    gameObject.SetActive(false);
                    return;
                }
                
                if (SimultaneousDisableConditions)
                {
                    // The disable watch stops once the start conditions fire, so a tutorial that
                    // is already queued is not deactivated by it.
                    disableConditions = conditionService.MonitorConditionsSimultaneous(DisableConditions)
                        .TakeUntil(enableConditions);
                }
                else
                {
                    disableConditions = conditionService.MonitorConditions(DisableConditions).TakeUntil(enableConditions);
                }
            }

            // Only start emissions that come before the first disable emission enqueue the
            // tutorial. AddTo disposes the subscription when the GameObject is destroyed.
            enableConditions.TakeUntil(disableConditions)
                .Subscribe(_ => EnqueueTutorial())
                .AddTo(gameObject);

            // The handle is kept in a field so BeginTutorial and OnDestroy can stop the disable
            // watch.
            disableConditionDisposable = disableConditions.Subscribe(_ => gameObject.SetActive(false));
        }

        private void OnDestroy()
        {
            disableConditionDisposable.Dispose();
        }

        private void EnqueueTutorial()
        {
            // Without a parent FTUEController, a met start condition has no effect.
            if (ftueController != null)
            {
                ftueController.EnqueueTutorial(this);
            }
        }

        /// <summary>
        /// Publishes the Start event, completes the listed tutorials that are not done yet, stops
        /// the disable watch so a running tutorial cannot be deactivated by it, then sends "Begin"
        /// to the flowchart.
        /// </summary>
        public void BeginTutorial()
        {
            // all enqueued tutorials are pending and waiting to be shown (i.e. StartConditions are true, but DisableConditions may not be) 
            // when this tutorial is shown (must be from start), completed any tutorials pending on this tutorial getting shown
            MessageBroker.Default.Publish<TutorialStartController.TutorialEvent>(new TutorialStartController.TutorialEvent()
            { 
                TutorialId = name, 
                Status = TutorialStartController.TutorialEvent.EventStatus.Start,
                Step = 0
            });

            foreach (var controller in TutorialsToDisableOnThisStarting)
            {
                // The check avoids adding a name twice to CompletedTutorials and avoids publishing
                // a second Complete event for it.
                if (!model.CompletedTutorials.Contains(controller.name))
                {
                    controller.OnComplete();
                }
            }

            disableConditionDisposable.Dispose();
            flowchart.SendFungusMessage("Begin");
        }

        public bool IsModalInExceptionList(GameObject modal)
        {
            return FTUEModalExceptionList.Contains(modal);
        }

        private void ContinueTutorial(string blockId, int commandIndex)
        {
            if (ftueController != null)
            {
                // With this flag set, a saved checkpoint marks the tutorial completed and clears
                // the checkpoint instead of resuming it.
                if (DontResumeOnRestart)
                {
                    model.CompletedTutorials.Add(name);
                    model.TutorialCheckpoint = String.Empty;
                    gameObject.SetActive(false);
                    return;
                }

                // Execution waits until the controller's WaitForCanResume sequence finishes, then
                // starts the saved block at the saved command index.
                ftueController.WaitForCanResume(this)
                    .ToObservable()
                    .Subscribe(_ =>
                    {
                        // kickstart flowchart to resume after last condition
                        var block = flowchart.FindBlock(blockId);

                        flowchart.ExecuteBlock(block, commandIndex);
                    });
            }
        } 
        
        public void OnConditionStep(AdcommCondition condition)
        {
            // Component.name is the GameObject's name, so this prefix matches the one Init tests.
            // The index is stored plus one so a resume starts after the condition: a condition at
            // index 4 in block "Main" of "Intro" saves "Intro,Main,5".
            var checkpointCondition = $"{flowchart.name},{condition.ParentBlock.BlockName},{condition.CommandIndex + 1}";
            model.TutorialCheckpoint = checkpointCondition;
            // The event's Step keeps the unadjusted index, and Description joins the descriptions
            // of the condition's entries with commas.
            MessageBroker.Default.Publish<TutorialStartController.TutorialEvent>(new TutorialStartController.TutorialEvent()
            { 
                TutorialId = name, 
                Status = TutorialStartController.TutorialEvent.EventStatus.Checkpoint,
                Checkpoint = checkpointCondition,
                Description = string.Join(",", condition.Conditions.Value.Select(v => v.Description).ToArray()),
                Step = condition.CommandIndex
            });
        }

        public void SetAllFlags()
        {
            foreach (var item in FlagsInTutorial)
            {
                // If two entries share a key, the later entry's value wins.
                model.Flags[item.Key] = item.Value ? GameModel.FLAG_ON : GameModel.FLAG_OFF;
            }
        }

        /// <summary>
        /// Init checks CompletedTutorials before the checkpoint, so a checkpoint left for this name
        /// is never used to resume.
        /// </summary>
        public void OnComplete()
        {
            model.CompletedTutorials.Add(name);
            var ev = new TutorialStartController.TutorialEvent()
            {
                TutorialId = name,
                Status = TutorialStartController.TutorialEvent.EventStatus.Complete,
                Step = flowchart.GetComponent<Block>().CommandList.Count
            };

            MessageBroker.Default.Publish(ev);
            ftueController.CompleteTutorial(this);
            gameObject.SetActive(false);
        }
    }
}
