/*
 * Swaps the colour of the Text on the same object as the pointer moves over it: HoverColor on
 * enter, NormalColor on exit.
 */
namespace ExitGames.UtilityScripts
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;


    /// <summary>
    /// Simple script to make text turn black on every button transition
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color NormalColor = Color.white;

        public Color HoverColor = Color.black;

        private Text _text;


        public void Awake()
        {
            // Caches the Text that RequireComponent guarantees, so the pointer handlers can set
            // its colour directly.
            this._text = this.GetComponent<Text>();
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            this._text.color = this.HoverColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this._text.color = this.NormalColor;
        }
    }
}
