/*
 * Lists the twelve earthly branches in cycle order, numbered from 1 like the stem enum.
 */
namespace ZalneNex.Utility.ChineseCalender
{
    /// <summary>
    /// 中国传统历法中，地支
    /// </summary>
    public enum etDiZhi
    {
        dzZi = 1,
        dzChou = 2,
        dzYin = 3,
        dzMao = 4,
        dzChen = 5,
        dzSi = 6,
        dzWu = 7,
        dzWei = 8,
        dzShen = 9,
        dzYou = 10,
        dzXu = 11,
        dzHai = 12
    };
}
