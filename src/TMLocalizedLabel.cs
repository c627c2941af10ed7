/*
 * Stores the id and parameters and writes the localized text to a TextMesh. Start draws an id set
 * beforehand, and Refresh can change it at any time.
 */
using UnityEngine;

namespace MIVEFEN.Localization
{
    /// <summary>
    /// Shows the localized text of localizationId, with its parameters, on a TextMesh.
    /// </summary>
    public class TMLocalizedLabel : MonoBehaviour
    {
        public string localizationId;
        public TextMesh textMesh;

        /// <summary>
        /// Starts empty, so Start passes no parameters.
        /// </summary>
        private string[] parameters = new string[0];

        private void Start()
        {
            if (!string.IsNullOrEmpty(localizationId))
            {
                Refresh(localizationId, parameters);
            }
        }

        public void Refresh(string localizationId, params string[] parameters)
        {
            this.localizationId = localizationId;
            this.parameters = parameters;
            textMesh.text = LocalizationManager.GetText(localizationId, parameters);
        }
    }
}
