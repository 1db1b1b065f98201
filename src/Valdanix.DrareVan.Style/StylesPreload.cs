namespace Valdanix.DrareVan.Style
{
    public class StylesPreload
    {
        public StylesPreload()
        {
        }
    }
}
