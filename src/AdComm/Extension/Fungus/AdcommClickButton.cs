/*
 * Provides a Fungus command that simulates a click on a tutorial target found by name through
 * TutorialTarget.Get. The block continues in every case, including when the target is missing or
 * inactive, or has neither a Button nor an ExtensionsToggle.
 */
using System;
using AdComm;
using UnityEngine;
using UnityEngine.UI;
using Fungus;

namespace AdComm.Extension.Fungus
{
    [AddComponentMenu ( "" )]
    [CommandInfo ( "AdComm" , "Click Button" , "Click on a button with specified TutorialTarget" )]
    public class AdcommClickButton : global::Fungus.Command
    {
        public string Object;

        public int Child = -1;

        public override void OnEnter ()
        {
            GameObject gObject = TutorialTarget.Get ( Object , true );
            if ( gObject != null )
            {
                // Child -1, the default, uses the target itself. A value of 0 or more selects that
                // child index, which must exist.
                if(Child >= 0)
                    gObject = gObject.transform.GetChild ( Child ).gameObject;

                if ( gObject.activeInHierarchy )
                {
                    Button button = gObject.GetComponent<Button> ();
                    ExtensionsToggle exToggle = gObject.GetComponent<ExtensionsToggle>();
                    // A Button takes priority: its onClick listeners are invoked directly.
                    // Otherwise the toggle's isOn value is flipped.
                    if ( button != null )
                    {
                        button.onClick.Invoke ();
                    }
                    else if ( exToggle != null )
                    {
                        exToggle.isOn = !exToggle.isOn;
                    }
                    else
                    {
                        Debug.LogErrorFormat ( "Unable to find button or toggle [{0}] for AdCommClickButton" , gObject.name );
                    }
                }
            }

            Continue ();
        }

        public override string GetSummary ()
        {
            return string.Format ( "Clicking button ({0})" , Object );
        }
    }
}
