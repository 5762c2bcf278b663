/*
 * A UI panel for a scratch ticket. On enable it creates an all-white texture matching the raw
 * image's size and displays it; Scratch then makes a circle of pixels transparent at a texture
 * position, revealing whatever sits beneath the image. SetData fills the localized price and
 * result texts. On disable the texture is destroyed, so every time the panel is shown again the
 * ticket starts fully covered.
 */
using NC.I18N;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace NC.GasStation.UI
{
    public class ScratchTicketPanel : MonoBehaviour
    {
        // ==================================================== members ===============================
    
        [SerializeField]
        public EGasStationShopChoice _ticket_type;

        [SerializeField] private TextMeshProUGUI _price;
        [SerializeField] private TextMeshProUGUI _gain;
        [SerializeField] private RectTransform _scratch_zone;
        [SerializeField] private RawImage _raw;

        private Texture2D _scratch;

        bool allow_paint;

        private void OnEnable()
        {
            // The sizeDelta is rounded up to whole pixels, so a 200.4 by 100 image gets a 201 by
            // 100 texture.
            _scratch = new Texture2D(Mathf.CeilToInt(_raw.rectTransform.sizeDelta.x), Mathf.CeilToInt(_raw.rectTransform.sizeDelta.y));
            // Here y walks the width and x the height, and SetPixel takes (y, x), so the first
            // argument stays the column and every pixel is covered even for a non-square texture.
            for (int y = 0; y < _scratch.width; y++)
            {
                for (int x = 0; x < _scratch.height; x++)
                {
                    _scratch.SetPixel(y, x, Color.white);
                }
            }
            // Without Apply the pixels set above would not reach the displayed texture.
            _scratch.Apply();

            _raw.texture = _scratch;
        }

        public void SetData(float price, float gain)
        {
            var gain_text = string.Empty;
            // A positive gain fills the WON text's {0} with the amount; zero or below shows the
            // LOST text.
            if (gain > 0)
                gain_text = string.Format(LocalizationManager.instance.GetLocalizedString("UI.STATION.TICKET.WON"), gain);
            else
                gain_text = LocalizationManager.instance.GetLocalizedString("UI.STATION.TICKET.LOST");

            // The format drops trailing zeros: 2.5 shows "2.5 €", 3 shows "3 €" and 1.239 shows
            // "1.24 €".
            _price.text = string.Format("{0:0.##} €", price);
            _gain.text = gain_text;
        }

        public void Scratch(Vector2 texture_position, int width)
        {
            // Positions are texture pixels, not screen points; anything outside the texture is
            // ignored.
            if (texture_position.x >= 0 && texture_position.x < _scratch.width
                && texture_position.y >= 0 && texture_position.y < _scratch.height)
            {
                // The cast truncates, so 10.7 scratches around pixel 10; the color is fully
                // transparent.
                EmptyCircle(_scratch, (int)texture_position.x, (int)texture_position.y, width, new Color(1f, 1f, 1f, 0f));
            }
        }

        /// <summary>
        /// For each horizontal offset x from 0 to r the column half-height is ceil(sqrt(r² − x²)),
        /// so r = 3 and x = 1 give ceil(2.83) = 3; each offset pair then writes four mirrored
        /// points, with all pixels read once and written back once.
        /// </summary>
        private void EmptyCircle(Texture2D tex, int cx, int cy, int r, Color col)
        {
            int x, y, px, nx, py, ny, d;

            Color32[] s_col_s = _scratch.GetPixels32();

            for (x = 0; x <= r; x++)
            {
                d = (int)Mathf.Ceil(Mathf.Sqrt(r * r - x * x));
                for (y = 0; y <= d; y++)
                {
                    px = cx + x;
                    nx = cx - x;
                    py = cy + y;
                    ny = cy - y;

                    // Indices are row-major, row times width plus column, matching the GetPixels32
                    // layout; the column checks stop a point past the left or right edge from
                    // wrapping into the neighbouring row, and the index bounds reject rows above
                    // or below.
                    var index_upright = (py * _scratch.width) + px;
                    var index_upleft = (py * _scratch.width) + nx;
                    var index_downright = (ny * _scratch.width) + px;
                    var index_downleft = (ny * _scratch.width) + nx;

                    if (px < _scratch.width && index_upright >= 0 && index_upright < s_col_s.Length)
                        s_col_s[index_upright] = col;
                    if (nx >= 0 && index_upleft >= 0 && index_upleft < s_col_s.Length)
                        s_col_s[index_upleft] = col;
                    if (px < _scratch.width && index_downright >= 0 && index_downright < s_col_s.Length)
                        s_col_s[index_downright] = col;
                    if (nx >= 0 && index_downleft >= 0 && index_downleft < s_col_s.Length)
                        s_col_s[index_downleft] = col;
                }
            }

            tex.SetPixels32(s_col_s);
            tex.Apply();
        }

        private void OnDisable()
        {
            // Frees the texture made in OnEnable, so the next enable builds a fresh white cover.
            Destroy(_scratch);
        }

        /// <summary>
        /// The scratch zone's rect, in its own local coordinates.
        /// </summary>
        public Rect Scratch_Zone => _scratch_zone.rect;
    }

}
