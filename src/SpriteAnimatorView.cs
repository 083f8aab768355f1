/*
 * Flipbook animation for a UI image. Enabling it splits TotalTime evenly across the sprites, shows
 * the first and cycles through the rest in a loop; disabling it stops the cycle. With TotalTime 2
 * and four sprites, each sprite shows for 0.5 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimatorView : MonoBehaviour
{
    public Image Img_Image;
    public List<Sprite> Sprites = new List<Sprite>();
    public float TotalTime;

    private float animTime;
    private int animIndex;

    private IDisposable coroutine = Disposable.Empty;

    private void OnEnable()
    {
        this.animIndex = 0;
        if (this.Sprites.Count != 0)
        {
            this.animTime = this.TotalTime / this.Sprites.Count;
            this.Img_Image.sprite = this.Sprites[this.animIndex];
            this.coroutine = Observable.FromCoroutine(CycleSprites).Subscribe();
        }
    }

    private void OnDisable()
    {
        this.coroutine.Dispose();
    }

    private IEnumerator CycleSprites()
    {
        var time = this.animTime;
        while (true)
        {
            time -= Time.deltaTime;
            // The timer resets to a full interval instead of carrying the overshoot, so a long
            // frame delays the next switch.
            if (time <= 0)
            {
                time = this.animTime;
                this.Img_Image.sprite = this.Sprites[++this.animIndex % this.Sprites.Count];
            }

            yield return null;
        }
    }
}
