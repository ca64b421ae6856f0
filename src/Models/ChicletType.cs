/*
 * Chiclet kinds numbered from zero; the default value is Grid, while None is 8.
 */
namespace NORROVIO.ScoreCenter.Models
{
    public enum ChicletType
    {
        Grid,
        ExpandedGrid,
        Fluid,
        Ad,
        LineScore,
        Full,
        ExpandedFull,
        SectionSubheader,
        None
    }
}
