/*
 * Provides a Fungus command that holds a block until game conditions are met. OnEnter injects the
 * condition service once, rewrites {Highlight} tokens in condition ids, and then subscribes to the
 * service with the whole condition array. The subscription uses either simultaneous monitoring or
 * the default mode and is tied to the GameObject's lifetime. When the observable emits,
 * OnConditionsMet can hide the say dialog, reports the step to the flowchart's
 * TutorialStartController and continues the block.
 */
using System;
using System.Linq;
using System.Text;
using Fungus;
using UnityEngine;
using UnityEngine.UI;
using Platforms;
using UniRx;
using Adic;
using FullInspector;

namespace AdComm.Extension.Fungus
{
    [CommandInfo("AdComm", "Conditions", "Waits for conditions to be met before executing the next command in the block.")]
    [AddComponentMenu("")]
    public class AdcommCondition : global::Fungus.Command
    {
        [Header("When conditions are met")]
        public bool ClearSayDialog = true;
        public bool SaveCheckpoint = true;

        public bool SimultaneousConditions;
        public FungusConditionModelWrapper Conditions;

        [Inject]
        public IConditionService ConditionService;

        /// <summary>
        /// Guards MonoInjectionExtension.Inject so dependencies are injected only on the first
        /// OnEnter, even when the command runs again.
        /// </summary>
        private bool injected;

        public override void OnEnter()
        {
            if ( !injected)
            {
                MonoInjectionExtension.Inject ( this );
                injected = true;
            }
            var sb = new StringBuilder();
            // Entries with an empty ConditionId are skipped. ConditionModel must be a class for
            // the assignment below to compile, so the rewrite changes the serialized array itself
            // and later runs no longer see the token.
            foreach (
                var condition in Conditions.Value.Where ( v => !string.IsNullOrEmpty ( v.ConditionId ) ) )
            {
                if ( condition.ConditionId.Contains ( "{Highlight}" ) )
                {
                    if ( sb.Length > 0 )
                    {
                        sb.Remove ( 0 , 1 );
                    }
                    condition.ConditionId = condition.ConditionId.Replace ( "{Highlight}" , sb.ToString () );
                }
            }

            // Both branches pass the whole array and differ only in the service method. Every
            // emission calls OnConditionsMet, which continues the block.
            if(SimultaneousConditions)
            {
                this.ConditionService.MonitorConditionsSimultaneous ( Conditions.Value )
                    .Subscribe ( _ => OnConditionsMet () )
                    .AddTo ( this.gameObject );
            }
            else
            {
                this.ConditionService.MonitorConditions ( Conditions.Value )
                    .Subscribe ( _ => OnConditionsMet () )
                    .AddTo ( gameObject );
            }
        }

        public override string GetSummary()
        {
            // Guards against an unset wrapper, a null or empty array, or a null first entry. A
            // single condition shows, for example, [Type] res:100, using Resource when it is set
            // and ConditionId otherwise.
            if(Conditions == null || Conditions.Value == null || Conditions.Value.Length == 0 || Conditions.Value[0] == null)
            {
                return "Error: No conditions set";
            }

            if(Conditions.Value.Length > 1)
            {
                return Conditions.Value.Length + " conditions";
            }
            else
            {
                var c = Conditions.Value[0];
                return string.Format ( "[{0}] {1}:{2}" , c.ConditionType , !string.IsNullOrEmpty ( c.Resource ) ? c.Resource : c.ConditionId , c.Threshold );
            }
        }

        public override Color GetButtonColor ()
        {
            return new Color32 ( 235 , 191 , 217 , 255 );
        }

        private void OnConditionsMet ()
        {
            if ( ClearSayDialog )
            {
                SayDialog sayDialog = SayDialog.GetSayDialog ();
                if ( sayDialog != null )
                {
                    sayDialog.gameObject.SetActive ( false );
                }
            }

            // The flowchart must carry a TutorialStartController. It is told about this step
            // before Continue moves on to the next command.
            GetFlowchart()
                .GetComponent<TutorialStartController>()
                .OnConditionStep ( this );

            Continue ();
        }
    }
}

/// <summary>
/// Non-generic subclass of FullInspector's fiValue, so the condition array can be a serialized
/// inspector field.
/// </summary>
[Serializable]
public class FungusConditionModelWrapper : fiValue<AdComm.ConditionModel[]>
{
}
