namespace MIVEFEN.Localization
{
    /// <summary>
    /// Shows the localized text of localizationId, with its parameters, on a TextMesh Pro label.
    /// </summary>
    public class TMProLocalizedLabel : TMProFontLabel
    {
        public string localizationId;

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
            RefreshParams(parameters);
        }

        public void RefreshParams(params string[] parameters)
        {
            this.parameters = parameters;
            SetLabelText(LocalizationManager.GetText(localizationId, parameters));
        }

        /// <summary>
        /// Shows text as given; the label keeps no id, so Start leaves it alone.
        /// </summary>
        public void RefreshExplicit(string text)
        {
            localizationId = null;
            SetLabelText(text);
        }
    }
}
