/*
 * Provides a Fungus command that asks the nearest FTUEController on this object or its parents to
 * deactivate its dialogs, then continues the block. When no controller is found, it only
 * continues.
 */
using AdComm;
using UnityEngine;
using Fungus;

namespace AdComm.Extension.Fungus
{
    [AddComponentMenu ( "" )]
    [CommandInfo ( "AdComm" , "Deactivate Dialogs" , "Deactivate any active tutorial dialogs in the scene" )]
    public class AdcommDeactivateDialogs : global::Fungus.Command
    {
        public override void OnEnter ()
        {
           var ftue = GetComponentInParent<FTUEController>();
            if ( ftue != null )
            {
                ftue.DeactivateDialogs();
            }
            Continue ();
        }

        public override string GetSummary ()
        {
            return string.Format ( "Deactivate Dialogs" );
        }
    }
}
