namespace NORROVIO.ScoreCenter.Models
{
    /// <summary>
    /// The feed's chicletType values (-1 means the list's own). Every value above GridOneRow takes
    /// the full width; GridTwoRow and GridOneRow share a row two to a line.
    /// </summary>
    public enum ChicletTypes
    {
        GridTwoRow,
        GridOneRow,
        GridTwoRowFluid,
        GridDetail,
        LineScore,
        IsFavorite,
        GridHeadlines
    }
}
