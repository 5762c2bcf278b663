/*
 * Pop-up that puts a localization key into its title text, then has the LocalizedText on that text
 * refresh the shown content from the key.
 */
namespace NC.Roaming.UI
{
    public class RoamingActionPopUp : NC.UI.UIPopUp
    {
        [UnityEngine.SerializeField]
        private TMPro.TextMeshProUGUI _title;

        public void SetData(string key)
        {
            this._title.text = key;
            this._title.GetComponent<NC.I18N.LocalizedText>().UpdateKeyAndTextContent();
        }
    }
}
