/*
 * Lays out one page dot per page, 64 units apart and centred on this transform. SetPage marks a
 * 1-based page as selected. Setup rebuilds the row, reusing the Dot template as the first dot.
 */
using UnityEngine;

public class LevelsPaginator : MonoBehaviour
{
    public Sprite Selected;
    public Sprite Deselected;

    public SpriteRenderer Dot;
    private SpriteRenderer[] Dots;

    private static int DOT_SPACE = 64;

    public void Setup(int pagesCount)
    {
        // Index 0 is the template Dot itself, so only the clones are destroyed.
        if (Dots != null)
        {
            for (int i = 1; i < Dots.Length; i++)
            {
                Destroy(Dots[i].gameObject);
            }
        }

        // With integer math, 4 pages give -64*3/2 = -96, so the dots sit at -96, -32, 32 and 96.
        int startPosX = -DOT_SPACE * (pagesCount-1) / 2;

        // pagesCount must be at least 1, or Dots[0] is out of range.
        Dots = new SpriteRenderer[pagesCount];
        Dots[0] = Dot;
        Dots[0].transform.localPosition = new Vector3(startPosX, 0, 0);
        Dots[0].transform.localScale = Vector3.one;
        Dots[0].sprite = Selected;

        for (int i = 1; i < pagesCount; i++)
        {
            Dots[i] = Instantiate(Dot);
            Dots[i].transform.SetParent(this.transform);

            Dots[i].transform.localScale = Vector3.one;
            Dots[i].sprite = Deselected;
            Dots[i].transform.localPosition = new Vector3(startPosX + i * DOT_SPACE, 0, 0);
        }
    }

    public void SetPage(int page)
    {
        // Page 0 or a page beyond the count deselects every dot.
        for (int i = 0; i < Dots.Length; i++)
        {
            if (i == page-1)
            {
                Dots[i].sprite = Selected;
            }
            else
            {
                Dots[i].sprite = Deselected;
            }
        }
    }
}
