// Stand-in for the maker's translation resources (LoadResources): the texts are written in French,
// the source language, and are given back as they are.
namespace LoadResources
{
    public static class LoadPack
    {
        public static string ProductName => "Polaris";

        public static string Translate(string texte)
        {
            return texte;
        }

        public static string StringFormat(string format, params object[] args)
        {
            return string.Format(Translate(format), args);
        }
    }
}
