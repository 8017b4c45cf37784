/*
 * Hooks the mod into the collection screen with Harmony postfixes. Every populated card gets a
 * click handler that closes open dropdown popups and shows that card's item in the info panel.
 * Closing the menu hides the panel and popups, and every controller redraw hides the panel and
 * calls SearchBar.EnsureBuilt.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CollectionQualityOfLife
{
    public class CardClickHandler : MonoBehaviour, IPointerClickHandler
    {
        public Item MyItem;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Open popups are closed first so a card click never leaves a dropdown hanging over
            // the info panel.
            SearchBar.ClosePopups();
            if (MyItem != null) InfoPanel.Show(MyItem);
        }
    }

    [HarmonyPatch(typeof(CollectionCard), "Populate", new Type[] { typeof(Item), typeof(bool), typeof(bool) })]
    internal static class CardPopulatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(CollectionCard __instance, Item item)
        {
            if (__instance == null || item == null) return;
            // The same card can be populated many times, so an existing handler is reused and only
            // its item swapped, never stacking several handlers on one card.
            CardClickHandler handler = __instance.GetComponent<CardClickHandler>();
            if (handler == null) handler = __instance.gameObject.AddComponent<CardClickHandler>();
            handler.MyItem = item;
        }
    }

    [HarmonyPatch(typeof(CollectionCanvasController), "CloseMenu")]
    internal static class ControllerClosePatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            InfoPanel.Hide();
            SearchBar.ClosePopups();
        }
    }

    /// <summary>
    /// Every redraw closes the detail panel, so it never shows an item from a previous page or
    /// filter, and re-checks that the bar is present.
    /// </summary>
    [HarmonyPatch(typeof(CollectionCanvasController), "Populate")]
    internal static class ControllerPopulatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(CollectionCanvasController __instance)
        {
            InfoPanel.Hide();
            SearchBar.EnsureBuilt(__instance);
        }
    }
}
