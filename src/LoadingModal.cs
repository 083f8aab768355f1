/*
 * A modal with no behaviour of its own; it relies entirely on ModalBase.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Adic;

public class LoadingModal : ModalBase
{
}
