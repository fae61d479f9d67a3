/*
 * Links one UI Button to one ability in AbilitiesManager. A click makes that ability current in
 * the manager. The selection mark is rechecked each time the manager raises OnAbilityTypeChanged,
 * and the cost label is filled once at Start. Awake hooks up the click listener, Start subscribes
 * and syncs, and OnDestroy unsubscribes, so AbilitiesManager.Instance must exist by Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AbilityButton : MonoBehaviour
{
    [Header("Ability Link")]
    [Tooltip("Тип способности, который включится при нажатии на эту кнопку")]
    [SerializeField] private AbilitiesManager.AbilityType _associatedAbility;

    [SerializeField] private TMP_Text _costText;

    [SerializeField] private GameObject _selectedMark;

    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
        if(_button != null)
        {
            _button.onClick.AddListener(OnButtonClick);
        }
        else
        {
            Debug.LogError($"[UI Абилок] На объекте {gameObject.name} не найден компонент Button!");
        }
    }

    private void Start()
    {
        AbilitiesManager.Instance.OnAbilityTypeChanged += CheckSelectedMarkActiveness;

        _costText.text = AbilitiesManager.Instance.GetAbilityCost(_associatedAbility).ToString();

        CheckSelectedMarkActiveness();
    }

    private void OnButtonClick()
    {
        if(AbilitiesManager.Instance != null)
        {
            Debug.Log($"[UI Абилок] Текущая способность переключена на: {_associatedAbility}");
            AbilitiesManager.Instance.ChangeCurrentAbility(_associatedAbility);
        }
    }

    private void CheckSelectedMarkActiveness()
    {
        // The mark shows only when this button's ability equals the manager's current ability, so
        // every button refreshes on each change.
        _selectedMark.SetActive(_associatedAbility == AbilitiesManager.Instance.currentAbility);
    }

    private void OnDestroy()
    {
        AbilitiesManager.Instance.OnAbilityTypeChanged -= CheckSelectedMarkActiveness;
    }
}
