/*
 * Reads the spreadsheet workbooks that Config references, once in Awake, and unpacks them into
 * public arrays, lists and dictionaries that other code reaches through the static Instance. A
 * dialogue is stored as pairs of rows. In each odd row, the cells from column 3 name a parent
 * node, and the cell directly below holds the child text. Each pair of rows becomes a LinkBiTree
 * rooted at the cell marked "null". The main and Valentine chat books share this parsing, the
 * friends book builds one FriendsInfo per listed friend the same way, and the mini book yields
 * per-row type/level lists and guess questions.
 */
using UnityEngine;
using FlexFramework.Excel;
using System.Collections.Generic;

public class ExcelReader : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until an instance has woken; a later instance's Awake replaces
    /// it.
    /// </summary>
    static ExcelReader instance;
    public static ExcelReader Instance { get { return instance; } }

    /// <summary>
    /// Assigned in the Inspector; Awake reads all four workbook sources from it, so it must be set
    /// before the component wakes.
    /// </summary>
    public Config Config;

    /// <summary>
    /// The three main level arrays are parallel and indexed by level from 0, while sex comes from a
    /// separate sheet and has its own length.
    /// </summary>
    [HideInInspector]
    public string[] LevelPersonName;
    [HideInInspector]
    public string[] levelTarget;
    [HideInInspector]
    public Tree.LinkBiTree<string>[] levelContent;
    [HideInInspector]
    public string[] sex;

    /// <summary>
    /// Same layout as the main level fields, filled from the Valentine workbook.
    /// </summary>
    [HideInInspector]
    public string[] LevelPersonNameValentine;
    [HideInInspector]
    public string[] levelTargetValentine;
    [HideInInspector]
    public Tree.LinkBiTree<string>[] levelContentValentine;
    [HideInInspector]
    public string[] sexValentine;

    /// <summary>
    /// Keyed by the name in column 0 of the friend-list sheet, and friendsList keeps those names in
    /// sheet order.
    /// </summary>
    public Dictionary<string, FriendsInfo> friendsInfoDic;
    [HideInInspector]
    public List<string> friendsList;
    [HideInInspector]
    public Dictionary<string, string> friendsSelfNameDic;

    /// <summary>
    /// Parallel lists: miniType[r][n] and miniLevel[r][n] come from the same underscore cell in row
    /// r of the mini friend-list sheet.
    /// </summary>
    [HideInInspector]
    public List<List<string>> miniType;
    [HideInInspector]
    public List<List<int>> miniLevel;


    /// <summary>
    /// Five parallel arrays, one entry per guess-sheet row after the header.
    /// </summary>
    [HideInInspector]
    public string[] guessTip;
    [HideInInspector]
    public int[] guessContent;
    [HideInInspector]
    public string[] answer1;
    [HideInInspector]
    public string[] answer2;
    [HideInInspector]
    public string[] answer3;

    private void Awake()
    {
        // Set before any loading, so Instance is non-null even if a later loader throws.
        instance = this;

        // Each loader reads its own workbook from Config and writes only its own fields.
        LoadLevelData();
        LoadFriendsInfo();
        LoadMiniData();

        LoadLevelDataValentine();
    }

    private void LoadLevelData()
    {
        WorkBook book = new WorkBook(Config.ChatContentData);
        WorkSheet worksheet = book["Level"];
        WorkSheet worksheet1 = book["主角性别"];

        // Row 0 is a header and each level takes two rows, so 5 rows give (5-1)/2 = 2 levels.
        int LevelCount = (worksheet.Count - 1) / 2; //排除表头

        LevelPersonName = new string[LevelCount];   //角色名称
        levelTarget = new string[LevelCount];       //聊天对方
        levelContent = new Tree.LinkBiTree<string>[LevelCount];   //聊天内容      

        for (int i = 0; i < worksheet.Count; i++)
        {
            //奇数表示选项
            if (i % 2 == 1)
            {
                // Row 1 maps to level index 0 and row 3 to index 1.
                int levelIndex = (i + 1) / 2;

                LevelPersonName[levelIndex - 1] = worksheet[i][1].Convert<string>();

                levelTarget[levelIndex - 1] = worksheet[i][2].Convert<string>();

                Tree.LinkBiTree<string> linkBiTree = new Tree.LinkBiTree<string>();
                // Placeholder until the root cell is read; columns go left to right, so the root
                // column must come before any column that names a parent.
                Tree.Node<string> LastNode = new Tree.Node<string>();

                for (int j = 3; j < worksheet[i].Count; j++)
                {
                    string t0 = worksheet[i][j].Convert<string>();
                    string t1 = worksheet[i + 1][j].Convert<string>();

                    // The literal text "null" marks the root: the cell below becomes the head and
                    // the node that later searches start from. A second such column would replace
                    // the head.
                    if (t0 == "null")
                    {
                        linkBiTree.Head = new Tree.Node<string>(t1);
                        LastNode = linkBiTree.Root();
                    }
                    else if (t0 != "")
                    {
                        // Looks up the node whose value equals t0, starting from the root; the
                        // match is read from SearchResult rather than returned.
                        linkBiTree.Search(LastNode, t0);
                        Tree.Node<string> temp = linkBiTree.SearchResult;

                        // A parent's first child goes left and any later one goes right, so column
                        // order decides which branch a reply lands on.
                        if (temp.LeftChild == null)
                            linkBiTree.InsertLeft(t1, temp);
                        else linkBiTree.InsertRight(t1, temp);
                    }
                }

                levelContent[levelIndex - 1] = linkBiTree;
            }
        }

        // The second sheet has a header row, and column 1 of every later row is copied, giving
        // Rows.Count - 1 entries.
        sex = new string[worksheet1.Rows.Count - 1];
        for (int i = 1; i < worksheet1.Rows.Count; i++)
        {
            sex[i - 1] = worksheet1.Rows[i][1].Convert<string>();
        }
    }

    /// <summary>
    /// Same parsing as LoadLevelData, applied to Config.ValentineData and written to the Valentine
    /// fields; a change to one parser should be mirrored in the other.
    /// </summary>
    private void LoadLevelDataValentine()
    {
        WorkBook book = new WorkBook(Config.ValentineData);
        WorkSheet worksheet = book["Level"];
        WorkSheet worksheet1 = book["主角性别"];

        int LevelCount = (worksheet.Count - 1) / 2; //排除表头

        LevelPersonNameValentine = new string[LevelCount];   //角色名称
        levelTargetValentine = new string[LevelCount];       //聊天对方
        levelContentValentine = new Tree.LinkBiTree<string>[LevelCount];   //聊天内容      

        for (int i = 0; i < worksheet.Count; i++)
        {
            //奇数表示选项
            if (i % 2 == 1)
            {
                int levelIndex = (i + 1) / 2;

                LevelPersonNameValentine[levelIndex - 1] = worksheet[i][1].Convert<string>();

                levelTargetValentine[levelIndex - 1] = worksheet[i][2].Convert<string>();

                Tree.LinkBiTree<string> linkBiTree = new Tree.LinkBiTree<string>();
                Tree.Node<string> LastNode = new Tree.Node<string>();

                for (int j = 3; j < worksheet[i].Count; j++)
                {
                    string t0 = worksheet[i][j].Convert<string>();
                    string t1 = worksheet[i + 1][j].Convert<string>();

                    if (t0 == "null")
                    {
                        linkBiTree.Head = new Tree.Node<string>(t1);
                        LastNode = linkBiTree.Root();
                    }
                    else if (t0 != "")
                    {
                        linkBiTree.Search(LastNode, t0);
                        Tree.Node<string> temp = linkBiTree.SearchResult;

                        if (temp.LeftChild == null)
                            linkBiTree.InsertLeft(t1, temp);
                        else linkBiTree.InsertRight(t1, temp);
                    }
                }

                levelContentValentine[levelIndex - 1] = linkBiTree;
            }
        }

        sexValentine = new string[worksheet1.Rows.Count - 1];
        for (int i = 1; i < worksheet1.Rows.Count; i++)
        {
            sexValentine[i - 1] = worksheet1.Rows[i][1].Convert<string>();
        }

    }

    private void LoadFriendsInfo()
    {
        friendsInfoDic = new Dictionary<string, FriendsInfo>();
        friendsList = new List<string>();
        friendsSelfNameDic = new Dictionary<string, string>();

        WorkBook Book = new WorkBook(Config.FriendsContentData);

        WorkSheet worksheet = Book["好友列表"];
        // This loop starts at row 0, so the list sheet has no header row. A repeated name makes
        // Dictionary.Add throw.
        for (int i = 0; i < worksheet.Rows.Count; i++)
        {
            string temp = worksheet.Rows[i][0].Convert<string>();
            friendsList.Add(temp);
            friendsSelfNameDic.Add(temp, worksheet.Rows[i][1].Convert<string>());
        }
        
        for (int k = 0; k < friendsList.Count; k++)
        {
            // Each friend's data lives in a sheet named exactly as the friend appears in the list.
            WorkSheet temp = Book[friendsList[k]];
            // Rows 0-3 hold the friend's properties and row 4 is skipped, so dialogue pairs start
            // at row 5; 9 rows give (9-4)/2 = 2 levels.
            int LevelCount = (temp.Rows.Count - 4) / 2;

            string[] target = new string[LevelCount];
            Tree.LinkBiTree<string>[] levelContent = new Tree.LinkBiTree<string>[LevelCount];

            for (int i = 5; i < temp.Rows.Count; i++)
            {
                //奇数表示选项
                if (i % 2 == 1)
                {
                    int levelIndex = (i + 1) / 2;
                    // Odd row i maps to index (i+1)/2 - 3, so row 5 gives 0 and row 7 gives 1.
                    // Column 1 of these rows is not read.
                    target[levelIndex - 3] = temp[i][2].Convert<string>();
                    Tree.LinkBiTree<string> linkBiTree = new Tree.LinkBiTree<string>();
                    Tree.Node<string> LastNode = new Tree.Node<string>();

                    for (int j = 3; j < temp[i].Count; j++)
                    {
                        string t0 = temp[i][j].Convert<string>();
                        string t1 = temp[i + 1][j].Convert<string>();

                        if (t0 == "null")
                        {
                            linkBiTree.Head = new Tree.Node<string>(t1);
                            LastNode = linkBiTree.Root();
                        }
                        else if (t0 != "")
                        {
                            linkBiTree.Search(LastNode, t0);
                            Tree.Node<string> temp1 = linkBiTree.SearchResult;

                            if (temp1.LeftChild == null)
                                linkBiTree.InsertLeft(t1, temp1);
                            else linkBiTree.InsertRight(t1, temp1);
                        }
                    }

                    levelContent[levelIndex - 3] = linkBiTree;
                }
            }



            // The four properties come from column 1 of rows 0 to 3.
            FriendsInfo friendsInfo = new FriendsInfo();
            friendsInfo.friendsName = temp.Rows[0][1].Convert<string>();
            friendsInfo.friendsUnlock = temp.Rows[1][1].Convert<string>();
            friendsInfo.normalTitle = temp.Rows[2][1].Convert<string>();
            friendsInfo.maxTitle= temp.Rows[3][1].Convert<string>();           
            friendsInfo.target = target;
            friendsInfo.friendsLevelContent = levelContent;

            // Keyed by the list-sheet name, not by the friendsName read from the friend's own
            // sheet.
            friendsInfoDic.Add(friendsList[k], friendsInfo);
        }     
    }

    private void LoadMiniData()
    {
        WorkBook book = new WorkBook(Config.MiniContentData);
        
        WorkSheet worksheet = book["好友列表"];
        WorkSheet worksheet1 = book["猜谜"];

        miniType = new List<List<string>>();
        miniLevel = new List<List<int>>();

        // Every row is read, including the first, and each row gets an inner list even when it is
        // empty, so miniType[r] stays aligned with sheet row r.
        for (int i = 0; i < worksheet.Rows.Count; i++)
        {
            List<string> miniTypeTemp = new List<string>();
            List<int> miniLevelTemp = new List<int>();

            for (int j = 0; j < worksheet.Rows[i].Count; j++)
            {
                string t = worksheet.Rows[i][j].Convert<string>();

                // Cells without an underscore are ignored.
                if (t.Contains("_"))
                {
                    // "quiz_2" yields type "quiz" and level 2. Parts after the second are dropped,
                    // and a non-numeric level makes int.Parse throw.
                    string[] temp = t.Split('_');
                    miniTypeTemp.Add(temp[0]);
                    miniLevelTemp.Add(int.Parse(temp[1]));
                }
            }
            miniType.Add(miniTypeTemp);
            miniLevel.Add(miniLevelTemp);
        }


        // Row 0 of the guess sheet is a header.
        int miniGuessCount = worksheet1.Rows.Count - 1;

        guessTip = new string[miniGuessCount];
        guessContent = new int[miniGuessCount];
        answer1 = new string[miniGuessCount];
        answer2 = new string[miniGuessCount];
        answer3 = new string[miniGuessCount];


        for (int i = 1; i < worksheet1.Rows.Count; i++)
        {
            // Column 0 is skipped and columns 1-5 fill the five arrays; a row with fewer cells
            // leaves the remaining entries null or 0.
            for (int j = 1; j < worksheet1.Rows[i].Count; j++)
            {
                string t = worksheet1.Rows[i][j].Convert<string>();

                if (j == 1)
                    guessTip[i - 1] = t;

                // Only the content column is converted to int; the other columns stay strings.
                if (j == 2)
                    guessContent[i - 1] = worksheet1.Rows[i][j].Convert<int>();

                if (j == 3)
                    answer1[i - 1] = t;

                if (j == 4)
                    answer2[i - 1] = t;

                if (j == 5)
                    answer3[i - 1] = t;
            }
        }
    }
}
