// Stand-in for the game's collection screen: what its scene holds and the mod looks up, built in
// Awake, and the paging the game does. Methods the mod patches are kept from being inlined, so the
// patches run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectionCard : MonoBehaviour
{
    public Item Item { get; private set; }
    public bool Unlocked { get; private set; }
    public bool IsNew { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Populate(Item item, bool unlocked, bool isNew)
    {
        Item = item;
        Unlocked = unlocked;
        IsNew = isNew;
    }
}

public class CollectionCanvasController : MonoBehaviour
{
    private const int CardsPerPage = 8;

    private RectTransform _outerPanelRT;
    private TextMeshProUGUI _pagesNumberTMP;
    private readonly List<CollectionCard> _cards = new List<CollectionCard>();
    private List<Item> _itemsToDisplay = new List<Item>();
    private int _totalPages;
    private int _pageNumber = 1;
    private bool _unlockedOnly;

    private void Awake()
    {
        _outerPanelRT = (RectTransform)Child(transform, "OuterPanel").transform;
        _pagesNumberTMP = Child(_outerPanelRT, "PagesNumber").AddComponent<TextMeshProUGUI>();
        _pagesNumberTMP.font = new TMP_FontAsset();
        Child(_outerPanelRT, "CloseButton").AddComponent<Button>().onClick.AddPersistentListener(this, "CloseMenu");
        Child(_outerPanelRT, "PreviousPageButton").AddComponent<Button>().onClick.AddPersistentListener(this, "PreviousPage");
        Child(_outerPanelRT, "NextPageButton").AddComponent<Button>().onClick.AddPersistentListener(this, "NextPage");
        Child(_outerPanelRT, "FilterDropdown").AddComponent<TMP_Dropdown>().onValueChanged.AddPersistentListener(this, "OnDropdownValueChangedCallback");
        for (int i = 0; i < CardsPerPage; i++)
        {
            _cards.Add(Child(_outerPanelRT, "Card" + i).AddComponent<CollectionCard>());
        }
    }

    private static GameObject Child(Transform parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent, false);
        return child;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        _pageNumber = Math.Max(1, GameStatics.LastCollectionPageViewed);
        _outerPanelRT.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenMenu()
    {
        _outerPanelRT.gameObject.SetActive(true);
        PopulateItemsToDisplay();
        Populate();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseMenu()
    {
        _outerPanelRT.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveFiltering()
    {
        _unlockedOnly = false;
    }

    /// <summary>The game's own filter: 1 shows unlocked items only.</summary>
    private void OnDropdownValueChangedCallback(int value)
    {
        _unlockedOnly = value == 1;
        _pageNumber = 1;
        PopulateItemsToDisplay();
        Populate();
    }

    private void NextPage() => TurnPage(1);

    private void PreviousPage() => TurnPage(-1);

    private void TurnPage(int step)
    {
        if (_pageNumber + step < 1 || _pageNumber + step > _totalPages)
        {
            return;
        }
        _pageNumber += step;
        GameStatics.LastCollectionPageViewed = _pageNumber;
        Populate();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PopulateItemsToDisplay()
    {
        _itemsToDisplay = typeof(Item).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Item)) && !t.IsAbstract)
            .Select(t => (Item)Activator.CreateInstance(t))
            .Where(i => !_unlockedOnly || SaveManager.IsItemUnlocked(i.GetType()))
            .OrderBy(i => i.Name)
            .ToList();
        _totalPages = Mathf.CeilToInt(_itemsToDisplay.Count / (float)CardsPerPage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Populate()
    {
        for (int i = 0; i < _cards.Count; i++)
        {
            int index = (_pageNumber - 1) * CardsPerPage + i;
            bool shown = index < _itemsToDisplay.Count;
            _cards[i].gameObject.SetActive(shown);
            if (shown)
            {
                Type itemType = _itemsToDisplay[index].GetType();
                _cards[i].Populate(_itemsToDisplay[index], SaveManager.IsItemUnlocked(itemType), SaveManager.GetUnobservedItems().Contains(itemType));
            }
        }
        _pagesNumberTMP.text = _pageNumber + "/" + _totalPages;
    }
}
