/*
 * Slows game time while the pointer is over the ability panel. On enter it turns off casting in
 * AbilitiesManager and eases Time.timeScale down to _targetTimeScale. On exit it turns casting
 * back on and eases the scale back to 1. Each pointer event stops the running transition before
 * starting a new one, so only one coroutine drives timeScale at a time. Disabling the object snaps
 * time straight back to normal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class AbilityPanelControlls : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Tactical Slow-Mo Settings")]
    [Tooltip("До какого уровня замедляется время в игре при наведении на кнопку (например, 0.25f — четверть скорости)")]
    [SerializeField, Range(0.05f, 1f)] private float _targetTimeScale = 0.3f;
    
    [Tooltip("Скорость перехода к замедлению и обратно")]
    [SerializeField] private float _timeFadeSpeed = 5f;

    private Coroutine _timeTransitionCoroutine;

    // Когда курсор ЗАХОДИТ на панель кнопок — плавно замедляем мир
    public void OnPointerEnter(PointerEventData eventData)
    {
        AbilitiesManager.Instance.canCast = false;
        if (_timeTransitionCoroutine != null) StopCoroutine(_timeTransitionCoroutine);
        _timeTransitionCoroutine = StartCoroutine(TransitionTimeScaleRoutine(_targetTimeScale));
    }
    private void OnDisable()
    {
        if(Time.timeScale < 1f)
        {
            Time.timeScale = 1f;
            // Also resets the fixed timestep to 0.02, though the transition coroutine only changes
            // timeScale and never touches fixedDeltaTime.
            Time.fixedDeltaTime = 0.02f;
        }
    }

    // Когда курсор ВЫХОДИТ с панели — плавно возвращаем нормальный ход времени
    public void OnPointerExit(PointerEventData eventData)
    {
        AbilitiesManager.Instance.canCast = true;

        if (_timeTransitionCoroutine != null) StopCoroutine(_timeTransitionCoroutine);
        _timeTransitionCoroutine = StartCoroutine(TransitionTimeScaleRoutine(1f));
    }

    private IEnumerator TransitionTimeScaleRoutine(float targetScale)
    {
        // The step uses real time, so the rate is _timeFadeSpeed scale units per real second
        // whatever the current slow-down. At the default 5, going from 1 to 0.3 takes 0.7 / 5 =
        // 0.14 s.
        while (!Mathf.Approximately(Time.timeScale, targetScale))
        {
            // Используем unscaledDeltaTime, чтобы расчет плавности шел в реальном времени
            Time.timeScale = Mathf.MoveTowards(Time.timeScale, targetScale, _timeFadeSpeed * Time.unscaledDeltaTime);
            yield return null;
        }
        Time.timeScale = targetScale;
    }
}
