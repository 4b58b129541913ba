// The game's record of one friend, as ExcelReader fills it from FriendsContent.xlsx and FriendsManager reads it.
public class FriendsInfo
{
    public string friendsName;
    public string friendsUnlock;
    public string normalTitle;
    public string maxTitle;
    public string description;
    /// <summary>
    /// The length of target is the number of levels AddIntimacy counts toward full intimacy.
    /// </summary>
    public string[] target;
    public Tree.LinkBiTree<string>[] friendsLevelContent;
}
