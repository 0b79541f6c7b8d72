/*
 * Stand-in for the game's loading screen: it shows while RunManager loads a level, starts the
 * level animation once the generator has its level (the level number, name and three graphics),
 * plays its turn sound as the load starts, its rev-up and crash sounds as the level is generated,
 * and stops.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Create builds a hidden object that survives scene loads, with image, level-text and stuck
/// children. StartLoading shows it, and Update then polls LevelGenerator.Instance each frame: it
/// fills the labels and graphics once, when a Level appears, and hides itself once Generated is
/// true. The sounds are console lines only.
/// </summary>
public class LoadingUI : MonoBehaviour
{
    public static LoadingUI instance;

    public Image loadingGraphic01;
    public Image loadingGraphic02;
    public Image loadingGraphic03;
    public TextMeshProUGUI levelNumberText;
    public TextMeshProUGUI levelNameText;
    public Transform stuckTransform;
    private bool _loading;
    private bool _animationStarted;

    public static void Create()
    {
        GameObject go = new GameObject("Loading UI", typeof(RectTransform));
        DontDestroyOnLoad(go);
        LoadingUI ui = go.AddComponent<LoadingUI>();
        ui.loadingGraphic01 = Child(go, "Loading Graphic 01").AddComponent<Image>();
        ui.loadingGraphic02 = Child(go, "Loading Graphic 02").AddComponent<Image>();
        ui.loadingGraphic03 = Child(go, "Loading Graphic 03").AddComponent<Image>();
        ui.levelNumberText = Child(go, "Level Number").AddComponent<TextMeshProUGUI>();
        ui.levelNameText = Child(go, "Level Name").AddComponent<TextMeshProUGUI>();
        ui.stuckTransform = Child(go, "Stuck").transform;
        go.SetActive(false);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private void Awake()
    {
        instance = this;
    }

    public void StartLoading()
    {
        gameObject.SetActive(true);
        _loading = true;
        _animationStarted = false;
        PlayTurn();
    }

    private void Update()
    {
        if (!_loading || LevelGenerator.Instance == null)
        {
            return;
        }
        if (!_animationStarted && LevelGenerator.Instance.Level != null)
        {
            _animationStarted = true;
            LevelAnimationStart();
        }
        if (LevelGenerator.Instance.Generated)
        {
            PlayRevUp();
            PlayCrash();
            StopLoading();
        }
    }

    public void LevelAnimationStart()
    {
        Level level = LevelGenerator.Instance.Level;
        levelNumberText.text = "LEVEL " + (RunManager.instance.levelsCompleted + 1);
        levelNameText.text = level.NarrativeName;
        loadingGraphic01.sprite = level.LoadingGraphic01;
        loadingGraphic02.sprite = level.LoadingGraphic02;
        loadingGraphic03.sprite = level.LoadingGraphic03;
    }

    public void StopLoading()
    {
        _loading = false;
        gameObject.SetActive(false);
        System.Console.WriteLine("[loading] done");
    }

    public void PlayTurn()
    {
        System.Console.WriteLine("[sound] loading screen turn");
    }

    public void PlayRevUp()
    {
        System.Console.WriteLine("[sound] loading screen rev-up");
    }

    public void PlayCrash()
    {
        System.Console.WriteLine("[sound] loading screen crash");
    }
}
