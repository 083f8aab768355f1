/*
 * Publishes a NavigationActionEvent on MessageBroker each time this object's Button is clicked.
 * With no Button, it publishes when its ExtensionsToggle turns on instead.
 */
using System;
using System.Linq;
using UnityEngine;
using AdComm.Analytic.Kongregate;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

public class KongregateNavigationActionTracker : MonoBehaviour
{
    public bool Unique;
    public bool OverrideElementName;
    public string OverriddenElementName;

    private string action;

    private void Start()
    {
        // If the object has neither component, this never-firing stream stays in place and nothing
        // is published.
        IObservable<Unit> observable = Observable.Never<Unit>();
        var button = GetComponent<Button>();
        if(button != null)
        {
            observable = button.onClick.AsObservable();
            action = "Clicked";
        }
        else
        {
            var toggle = GetComponent<ExtensionsToggle>();
            if(toggle != null)
            {
                // Only changes to true pass, so turning the toggle off is not reported.
                observable = toggle.onValueChanged.AsObservable().Where(v => v).AsUnitObservable();
                action = "Toggled";
            }
        }

        observable
            .Subscribe(OnEvent)
            .AddTo(gameObject);
    }

    private void OnEvent(Unit _)
    {
        // Origin is the parent's path. ElementName is the override text when OverrideElementName
        // is set, and the object's name otherwise.
        MessageBroker.Default.Publish(new NavigationActionEvent
        {
            Origin = transform.parent.GetPath(),
            ElementName = OverrideElementName ? OverriddenElementName : name,
            Result = action,
            Unique = Unique
        });
    }
}
