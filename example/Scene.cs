// The scene that Unity would load: a Canvas, one Game object with every manager, the inspector fields
// (the workbooks, empty prefabs, blank sprites and clips, curves) and the screens the code opens, hidden.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>Builds a fresh scene, starts it and runs its first frame. prefsFile may be null.</summary>
    public static void Load(string prefsFile)
    {
        if (prefsFile != null)
        {
            PlayerPrefs.Load(prefsFile);
        }
        // Player.Reset runs first and Build comes before StartScene and the first Frame, so the
        // whole hierarchy and every inspector field exist when the managers' startup code looks
        // them up.
        Player.Reset();
        Build();
        Player.StartScene();
        Player.Frame();
    }

    static void Build()
    {
        Transform canvas = new GameObject("Canvas").transform;
        canvas.Find("Main/power");
        canvas.Find("Main/gold/count");
        canvas.Find("Chat");
        canvas.Find("TipPop");
        canvas.Find("LevelFriendsUnlockTipPoint/Text").GetComponent<Text>();
        canvas.Find("Main/friends/LevelFriendsUnlockTip/Text").GetComponent<Text>();
        // Pairs of a button path and its label: each even index is a path and the next odd index
        // is its text, 13 pairs in all; for example i = 0 sets Main/startGame/Text to 开始. An array
        // of odd length would make buttons[i + 1] throw.
        string[] buttons = { "Main/startGame", "开始", "Main/friends", "好友", "Main/touxiang", "头像", "Main/setting", "设置", "Main/checkIn", "签到",
            "Main/valentine", "情人节", "Setting/content/music/open", "音乐 开", "Setting/content/music/close", "音乐 关", "Setting/content/haptic/open", "震动 开",
            "Setting/content/haptic/close", "震动 关", "Setting/content/yinsi", "隐私政策", "Setting/content/tiaokuan", "用户协议", "Setting/content/back", "返回" };
        for (int i = 0; i < buttons.Length; i += 2)
        {
            canvas.Find(buttons[i] + "/Text").GetComponent<Text>().text = buttons[i + 1];
        }
        canvas.Find("Guide/hand/Text").GetComponent<Text>().text = "点这里";
        // Every screen except Main starts hidden; GuideManager.ShowGuide and MainManager.ShowMask
        // switch Guide and mask back on themselves when they need them.
        foreach (string screen in new[] { "Setting", "Friends", "Touxiang", "powerPop", "Settle", "valentinePop", "mask", "Guide", "checkInPop" })
        {
            canvas.Find(screen).gameObject.SetActive(false);
        }

        Transform treasure = canvas.Find("Main/Treasure/progress");
        Transform pages = canvas.Find("Touxiang/Scroll View/Viewport/Content");
        // One loop fills two grids: progress nodes 1 to 5 of the treasure bar, and cells 1 to 9 on
        // each of the 4 Touxiang pages, which gives 36 avatar slots.
        for (int i = 1; i <= 9; i++)
        {
            if (i <= 5)
            {
                treasure.Find(i + "/fill");
            }
            for (int page = 1; page <= 4; page++)
            {
                pages.Find(page + "/" + i + "/Image");
            }
        }
        Transform map = canvas.Find("valentinePop/map");
        for (int i = 0; i < 4; i++)
        {
            // Four line points in a zigzag: i = 0 to 3 gives (0,0), (10,10), (20,0), (30,10),
            // because i % 2 * 10 lifts only the odd ones.
            map.Find("linePoint/" + i).localPosition = new Vector3(i * 10, i % 2 * 10);
        }

        var game = new GameObject("Game");
        var config = ScriptableObject.CreateInstance<Config>();
        // Each workbook is read from the embedded resource of the same name into the Config that
        // the ExcelReader below holds.
        config.ChatContentData = Workbook("ChatContent.xlsx");
        config.FriendsContentData = Workbook("FriendsContent.xlsx");
        config.MiniContentData = Workbook("MiniContent.xlsx");
        config.ValentineData = Workbook("Valentine.xlsx");
        game.AddComponent<ExcelReader>().Config = config;
        game.AddComponent<MainManager>();
        game.AddComponent<SettingManager>();
        game.AddComponent<TimeManager>();
        game.AddComponent<MoneyManager>();
        game.AddComponent<GuideManager>();
        game.AddComponent<FullAdTime>();
        game.AddComponent<TTADManager>();
        game.AddComponent<ValentineManager>();
        game.AddComponent<PowerManager>().curPowerSprites = Sprites("power", 3);
        game.AddComponent<TreasureManager>().flyTouxiang = Prefab("flyTouxiang");

        var audio = game.AddComponent<AudioManager>();
        // Both sources sit on the Game object: bgm holds the single music clip, and sound has no
        // clip of its own and plays the effects that AudioManager.PlayAudio looks up by name among
        // win, fail, recieve and send.
        audio.bgm = game.AddComponent<AudioSource>();
        audio.bgm.clip = new AudioClip("bgm");
        audio.sound = game.AddComponent<AudioSource>();
        audio.clips = new[] { "win", "fail", "recieve", "send" }.Select(n => new AudioClip(n)).ToArray();

        var touxiang = game.AddComponent<TouxiangManager>();
        touxiang.defaltSprite = new Sprite("default");
        touxiang.waitSprite = new Sprite("wait");
        touxiang.goldSprites = Sprites("gold", 9);
        touxiang.adSprites = Sprites("ad", 9);
        touxiang.levelSprites = Sprites("level", 9);
        touxiang.limitedSprites = Sprites("limited", 9);
        touxiang.targetSprites = Sprites("target", 68);
        // The unlock animation prefab starts with its rotate child hidden.
        touxiang.unlockAnima = Prefab("unlockAnima", "rotate").transform;
        touxiang.unlockAnima.Find("rotate").GetComponent<Image>();

        var friends = game.AddComponent<FriendsManager>();
        friends.friendCell = Prefab("friendCell", "guideMask", "btn/guide", "tag", "content/intimacy");
        friends.normalBigBg = new Sprite("normalBigBg");
        friends.finishBigBg = new Sprite("finishBigBg");
        friends.normalSmallBg = new Sprite("normalSmallBg");
        friends.finishSmallBg = new Sprite("finishSmallBg");
        friends.finishEase = Linear();

        var chat = game.AddComponent<ChatManager>();
        // The chat prefab and the listed parts start hidden, so the chat screen stays off until
        // the chat code shows it.
        chat.chatGo = Prefab("ChatGo", "target", "targetFail", "targetSuccess", "Select", "mask", "nameBg/loading");
        chat.chatGo.SetActive(false);
        chat.cellLeft = Prefab("cellLeft");
        chat.cellRight = Prefab("cellRight", "Panel/textBg/Text/alert");
        chat.cellPhoto = Prefab("cellPhoto");
        chat.cellPhoto.transform.Find("Panel/textBg/photo/blur/text").GetComponent<Text>().text = "看视频查看原图";
        chat.photos = Sprites("photo", 3);
        chat.blurPhotos = Sprites("blurPhoto", 3);
        chat.barEase = Linear();
        chat.chatType = "mainLevel";

        var mini = game.AddComponent<MiniManager>();
        mini.contentSprites = Sprites("guess", 3);
        mini.guessGo = Prefab("GuessGo", "targetFail", "targetSuccess", "mask",
            "Select/btn1/Button/result", "Select/btn2/Button/result", "Select/btn3/Button/result");
        for (int i = 1; i <= 3; i++)
        {
            // Each of the three guess buttons starts with its outline off.
            mini.guessGo.transform.Find("Select/btn" + i + "/Button").GetComponent<Outline>().enabled = false;
        }

        game.AddComponent<SettleManager>();

        var checkIn = game.AddComponent<CheckIn>();
        checkIn.checkInPop = canvas.Find("checkInPop").gameObject;
        checkIn.content = checkIn.checkInPop.transform.Find("content");
        // gettedGOs[0] is the getted mark of day1, up to gettedGOs[6] for day7.
        checkIn.gettedGOs = Enumerable.Range(1, 7).Select(i => checkIn.content.Find("day" + i + "/getted").gameObject).ToArray();
        for (int i = 1; i <= 7; i++)
        {
            checkIn.content.Find("day" + i + "/label").GetComponent<Text>().text = "第" + i + "天";
            checkIn.content.Find("day" + i + "/today/Text").GetComponent<Text>().text = "领取";
        }

        var flyGold = game.AddComponent<FlyGold>();
        flyGold.flyGold = Prefab("flyGold").transform;
        flyGold.goldUp = Prefab("goldUp", "Image").transform;
        flyGold.goldUp.Find("Image").GetComponent<Image>();
        flyGold.goldUp.Find("count").GetComponent<Text>();
        // Gold flies from and to the same node, Main/gold.
        flyGold.generatePos = canvas.Find("Main/gold");
        flyGold.targetPos = canvas.Find("Main/gold");

        // ValentineManager.UpdateUi calls CalculatePathValentine.Instance.DrawLine, so the map
        // needs this component and its two LineRenderers before the Valentine pop is first opened.
        map.gameObject.AddComponent<CalculatePathValentine>();
        map.Find("line1").GetComponent<LineRenderer>();
        map.Find("line2").GetComponent<LineRenderer>();
    }

    /// <summary>An empty prefab, outside the Canvas, with the named parts hidden as the code first expects them.</summary>
    static GameObject Prefab(string name, params string[] hidden)
    {
        var prefab = new GameObject(name);
        // With no paths given, the prefab comes back with every part active.
        foreach (string path in hidden)
        {
            prefab.transform.Find(path).gameObject.SetActive(false);
        }
        return prefab;
    }

    static Sprite[] Sprites(string name, int count)
    {
        // Names carry a 1-based suffix: Sprites("gold", 9) gives gold1 to gold9, and a count of 0
        // gives an empty array.
        return Enumerable.Range(1, count).Select(i => new Sprite(name + i)).ToArray();
    }

    static AnimationCurve Linear()
    {
        // Maps progress to itself, 0 to 0 and 1 to 1, so a tween eased with this curve moves at an
        // even rate.
        return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    }

    static byte[] Workbook(string name)
    {
        // GetManifestResourceStream returns null when no embedded resource has that name, and
        // CopyTo then throws, so every workbook name must be embedded in this assembly.
        using (Stream stream = typeof(Scene).Assembly.GetManifestResourceStream(name))
        using (var bytes = new MemoryStream())
        {
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }
}
