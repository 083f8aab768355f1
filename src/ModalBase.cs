/*
 * Base modal lifecycle: Awake hides the object and injects services, and Init registers the modal
 * with NavigationService. OnModalRegistered shows it and plays Intro, CloseModal plays Outro, and
 * OnOutroFinished unregisters and destroys it. Subclasses override these steps and call the base
 * versions to keep that order.
 */
using UnityEngine;
using UniRx;
using Adic;
using AdComm;

[RequireComponent(typeof(Animator))]
public class ModalBase : FullInspector.BaseBehavior
{
    public Animator Animator;
    public bool CanStack;
    public bool AllowDuplicateModals;

    [Inject]
    protected NavigationService navService;

    public virtual void Awake()
    {
        gameObject.SetActive(false);

        Animator = GetComponent<Animator>();

        this.Inject();
    }

    public virtual void Init(params object[] args)
    {
        navService.RegisterModal(this);
    }

    public virtual void OnModalRegistered()
    {
        gameObject.SetActive(true);
        Animator.SetTrigger("Intro");
    }

    public virtual void CloseModal(Unit a)
    {
        // Only starts the animation; the object is removed in OnOutroFinished.
        Animator.SetTrigger("Outro");
    }

    public virtual void OnIntroFinished()
    {

    }

    public virtual void OnOutroFinished()
    {
        navService.UnregisterModal(this);
        Destroy(gameObject);
    }

    protected string Translate(string token)
    {
        return LocalizationService.Instance.TranslateToken(token);
    }
}
