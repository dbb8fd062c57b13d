namespace CydaRia.Base
{
    /// <summary>
    /// One attribute of a description block: its tag, the prompt shown for it and the text it
    /// holds until filled in.
    /// </summary>
    public class DescriptionField
    {
        public DescriptionField(string tag, string prompt, string defaultText)
        {
            Tag = tag;
            Prompt = prompt;
            DefaultText = defaultText;
        }

        public string Tag { get; }
        public string Prompt { get; }
        public string DefaultText { get; }
    }
}
