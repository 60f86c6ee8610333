/*
 * Plain pair of a language tag and its display name.
 */
namespace Norvomex.Model
{
    public class LanguageInfoModel
    {
        public string LeftTag { get; set; }
        public string DisplayName { get; set; }
    }
}
