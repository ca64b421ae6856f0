/*
 * Cell kinds numbered from zero, so Unknown is the default value.
 */
namespace NORROVIO.ScoreCenter.Models
{
    public enum CellType
    {
        Unknown,
        APNSBranch,
        APNSLeaf,
        Branch,
        Editable,
        Leaf,
        Login,
        Reset,
        WebView,
        CheckMark
    }
}
