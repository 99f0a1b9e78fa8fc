/// <summary>
/// A page's layout: how many step slots it holds, in columns by rows; Custom takes its slots from
/// a custom layout.
/// </summary>
public enum Ins_PageDesign_TemplateT
{
    Custom = 0,
    OneByOne,
    OneByTwo,
    TwoByOne,
    TwoByTwo,
    TwoByThree,
    ThreeByTwo,
    ThreeByThree,
}
