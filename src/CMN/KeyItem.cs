namespace CMN
{
    /// <summary>
    /// A key with the text shown for it in lists.
    /// </summary>
    public class KeyItem
    {
        public object Key;
        public string Text;

        public KeyItem(object key, string text)
        {
            Key = key;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
