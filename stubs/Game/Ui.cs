// Stand-in of the game's HUD controller (UiReferenceController) and its menu types.
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Il2Cpp
{
    public enum MenuType
    {
        None,
        RouletteMenu,
    }

    /// <summary>The host's HUD: what its roulette texts, buttons and menu shortcut point at.</summary>
    public sealed class UiReferenceController : MonoBehaviour
    {
        /// <summary>The chip value a fresh betting menu starts at.</summary>
        private const long StartingBetAmount = 1000;

        public static UiReferenceController Instance { get; internal set; }

        public TMP_Text rouletteBetAmountText;
        public TMP_Text rouletteCurrentTotalBetText;
        public TMP_Text rouletteMaxWinText;
        public TMP_Text rouletteCurrentOddsText;
        public Button rouletteIncreaseBetButton;
        public Button rouletteDecreaseBetButton;
        public Button rouletteClearBetsButton;
        public Il2CppSystem.Collections.Generic.List<RouletteButtonUI> rouletteButtons = new();
        public RouletteButtonUI currentSelectedRouletteButton;
        public Il2CppSystem.Collections.Generic.List<InteractionMenuPair> interactionMenus = new();

        /// <summary>Readies the betting menu through the bound references.</summary>
        public void Roulette_Setup() => rouletteBetAmountText.text = $"{StartingBetAmount:N0}";

        public sealed class InteractionMenuPair
        {
            public MenuType menuType;
            public UiToggleableMenu menu;
        }

        public sealed class UiToggleableMenu
        {
            public GameObject panel;
            public GameObject firstSelectable;

            public UiToggleableMenu(GameObject panel, GameObject firstSelectable)
            {
                this.panel = panel;
                this.firstSelectable = firstSelectable;
            }
        }
    }
}
