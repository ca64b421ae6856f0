/*
 * Exposes one StringLibrary shared by all LocalizedStrings instances, since the property returns a
 * static field.
 */
namespace NORROVIO.ScoreCenter.Localization
{

    public class LocalizedStrings
    {
        private static readonly StringLibrary stringLibrary = new StringLibrary();

        public StringLibrary StringLibrary
        {
            get
            {
                return stringLibrary;
            }
        }
    }
}
