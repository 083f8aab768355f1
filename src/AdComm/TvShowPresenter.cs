/*
 * Turns on shader atlas layers of a per-object material copy as their conditions are met. Awake
 * clones the image's material so changes stay on this image. WireConditions injects services and
 * stores the conditions. Each OnEnable resets every "_Atlas{i}Enabled" flag to 0, then sets it to
 * 1 when the condition service emits for that condition, until the object is disabled.
 * WireConditions must run before enabling for the conditions to take effect.
 */
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm {
public class TvShowPresenter : MonoBehaviour {

    private const string MATERIAL_INSTANCE_SUFFIX = "_Instance";

    public RawImage Image;

    // The wired service is bound as IConditionService; an unbound ConditionService would come unwired.
    [Inject]
    private IConditionService conditionService;
    private ConditionModel[] conditions;
    private Material materialInstance;

    private void Awake() {
        materialInstance = new Material(Image.material);
        materialInstance.name = materialInstance.name + MATERIAL_INSTANCE_SUFFIX;
        Image.material = materialInstance;
    }

    public void WireConditions(params ConditionModel[] conditions) {
        this.Inject();
        this.conditions = conditions;
    }

    private void OnDestroy() {
        // The clone was made at runtime, so it is destroyed with this object.
        Destroy(materialInstance);
    }

    private void OnEnable() {
        if (conditions == null) return;

        var format = "_Atlas{0}Enabled";
        for (int i = 0; i < conditions.Length; i++) {
            var shaderKey = string.Format(format, i);
            // The flag is reset on every enable, so a layer stays off until its condition emits
            // again.
            materialInstance.SetFloat(shaderKey, 0f);

            conditionService.MonitorCondition(conditions[i])
                .TakeUntilDisable(gameObject)
                .Subscribe(_ => materialInstance.SetFloat(shaderKey, 1f))
                .AddTo(gameObject);
        }
    }
}
}
