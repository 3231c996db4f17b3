/*
 * Draws a step indicator: Awake numbers each page by its array position, and SetActivePage styles
 * every page as done, current or upcoming relative to the given index.
 */
using UnityEngine;

public class PurchaseProgress : MonoBehaviour
{
    [System.Serializable]
    public class Page
    {
        public UILabel label;
        public UISprite foregroundSprite;
        public GameObject foregroundLine;
        private int index;
        private Color initialLabelColor;
        public void Init(int index_)
        {
            index = index_;
            initialLabelColor = label.color;
        }
        public void SetActive(int currentActive)
        {
            bool is_active = index == currentActive;
            // The current page is white, earlier pages are blue (0, 153, 240 scaled to 0–1), and
            // later pages keep the colour captured in Init. With current = 2, pages 0–1 show Done,
            // page 2 shows Current, and page 3 hides its foreground.
            label.color = is_active ? Color.white : index < currentActive ? new Color(0.0f, 153.0f, 240.0f, 255.0f) / 255.0f : initialLabelColor;
            foregroundSprite.spriteName = "PurchaseProgressForeground" + (index < currentActive ? "Done" : "Current");
            foregroundSprite.gameObject.SetActive(index <= currentActive);
            if (foregroundLine != null)
            {
                foregroundLine.SetActive(index <= currentActive);
            }
        }
    }

    public Page[] pages;

    private void Awake()
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].Init(i);
        }
    }

    public void SetActivePage(int index)
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(index);
        }
    }
}
