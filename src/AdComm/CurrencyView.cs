using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System;

using Adic;

using UniRx;

namespace AdComm
{
  /// <summary>
  /// Shows the quantity of the resource named by NumericResource and makes it the selected currency
  /// when its toggle turns on.
  /// </summary>
  public class CurrencyView : MonoBehaviour
  {
    public string NumericResource;

    [Inject] public CurrencyViewModel ViewModel;
    [Inject] public IconService IconService;

    public ExtensionsToggle Tgl_Main;
    public TextMeshProUGUI Txt_Qty;

    private Resources.ResourceModel resource;

    private string originalQtyText = string.Empty;
    private string localizedQtyText = string.Empty;

    void Start()
    {
      resource = Resources.Get ( NumericResource );
      // Read before any update, because the label text is a format template that is filled first
      // with the plural name and then with the quantity.
      originalQtyText = Txt_Qty.text;

      this.Inject ();

      ViewModel.Wire ( resource );

      ViewModel.Model.Resources[ resource ].Subscribe ( OnQtyChanged ).AddTo ( this );

      if ( Tgl_Main != null )
      {
        // Only the switch to on selects the currency; turning off is ignored.
        Tgl_Main.onValueChanged.AsObservable().Where ( v => v ).Subscribe ( v => ViewModel.OnCurrencyChanged() ).AddTo ( this );

        // Hack to set current resource on first few currency bar as chrome
        if ( name == "Currency0" )
        {
          ViewModel.OnCurrencyChanged ();
          Tgl_Main.isOn = true;
        }

        // this is required because changing the transform order of the toggles with dotween triggers the onvaluechanged callbacks
        // by observing onvaluechanged with a delay of 10 milliseconds we wait until the transform order of the parent has finalized
        // which then causes the property of the OnValueChanged callback to be true or false correct
        Tgl_Main.onValueChanged.AsObservable().Delay ( TimeSpan.FromMilliseconds ( 10 ) ).Subscribe ( v => 
        {
          if ( v )
          {
            // A selected item gets its own overriding canvas at sorting order 1 so it draws above
            // its siblings. An existing canvas is left unchanged.
            var hCanvas = gameObject.GetComponent<Canvas>();

            if ( hCanvas == null )
            {
              hCanvas = gameObject.AddComponent<Canvas>();
              hCanvas.overrideSorting = true;
              hCanvas.sortingOrder = 1;
            }
          }
          else
          {
            gameObject.RemoveComponent<Canvas> ();
          }
        }).AddTo ( this );
      }

      // Runs once now to build the localized template and show the current quantity, then again on
      // every language change.
      OnLocalizationChanged ( LocalizationService.Instance );

      LocalizationService.Instance.LocalizationChangedSecond.Subscribe ( OnLocalizationChanged ).AddTo ( this );
    }

    private void OnQtyChanged ( double qty )
    {
      Txt_Qty.text = string.Format ( localizedQtyText, FormatExtensions.CurrencyString ( qty ) );
    }

    private void OnLocalizationChanged ( LocalizationService localization )
    {
      // The plural name fills the template first, leaving the quantity placeholder for
      // OnQtyChanged.
      localizedQtyText = string.Format ( originalQtyText, resource.Plural );

      OnQtyChanged ( ViewModel.Model.Resources[ resource ].Value );
    }

    void OnDestroy ()
    {
      if ( ViewModel != null )
        ViewModel.Dispose ();
    }
  }
}
