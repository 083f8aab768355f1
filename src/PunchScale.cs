/*
 * Punch-scales Target with DOTween. The tween is built on the first call and kept alive by
 * SetAutoKill(false), so later calls restart it.
 */
using DG.Tweening;
using UnityEngine;

public class PunchScale : MonoBehaviour
{
	public RectTransform Target;
	public Vector3 Size = Vector3.one;
	public float Duration = .2f;
	private Tween tween;

	public void Punch ()
	{
		if ( tween == null )
		{
			tween = Target.DOPunchScale ( Size , Duration , 0 , 0f ).SetAutoKill ( false );
		}
		else
		{
			tween.Restart ();
		}
	}
}
