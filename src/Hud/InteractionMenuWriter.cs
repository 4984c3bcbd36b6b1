using Il2Cpp;
using UnityEngine;

namespace RouletteRevival.Hud;

/// <summary>
/// Points the game's own menu shortcut at the roulette panel, through the entries the game keeps
/// in <c>UiReferenceController.interactionMenus</c> by <see cref="MenuType"/>.
/// </summary>
public static class InteractionMenuWriter
{
    /// <summary>
    /// Registers the roulette panel under <see cref="MenuType.RouletteMenu"/>, replacing an
    /// existing entry of that type so repeated binding never leaves stale panels behind.
    /// </summary>
    public static void SetRouletteMenu(UiReferenceController ui, GameObject panel, GameObject firstSelectable)
    {
        Il2CppSystem.Collections.Generic.List<UiReferenceController.InteractionMenuPair> menus = ui.interactionMenus;
        var pair = new UiReferenceController.InteractionMenuPair
        {
            menuType = MenuType.RouletteMenu,
            menu = new UiReferenceController.UiToggleableMenu(panel, firstSelectable),
        };

        // Replaces the first RouletteMenu entry in place and returns. It appends only when none
        // exists, so calls through here never add a second entry of this type.
        for (int i = 0; i < menus.Count; i++)
        {
            if (menus[i].menuType == MenuType.RouletteMenu)
            {
                menus[i] = pair;
                return;
            }
        }

        menus.Add(pair);
    }
}
