/*
 * Drives one level button on a chapter map of planets. Start and Setup read the level's save state
 * from GameState and choose the sprite and star colors, then the button either fades in after the
 * title or starts blinking if it is the active level. Mouse handlers move it from highlighted to
 * active (enlarged and blinking), then to confirm mode, then to PlayLevel, which grows the planet
 * to fill the view and loads the level. The flags fadingIn, isTransitioning, isActiveLevel and
 * confirmMode gate the handlers, Update and StartBlink. currColor and currStarColor hold the
 * resting colors that blinks and fades return to.
 */
using UnityEngine;
using System.Collections;

[SelectionBase]
public class ButtonChapterPlanet : LittleMissBehaviour
{
    public int levelIndex;
    public Color highlightColor;
    public Color completedColor;
    public Color transitionColor;
    public Color lockedColor;
    public Color secretColor;

    public SpriteRenderer noiseSprite;
    public SpriteRenderer fillSprite;
    public SpriteRenderer starSprite;

    public TextMesh text;
    public Sprite outlineSprite;

    public float defaultSize
    {
        get; private set;
    }

    /// <summary>
    /// The active planet is drawn at 1.3 times defaultSize, so a defaultSize of 0.5 gives 0.65.
    /// </summary>
    private const float ACTIVE_SIZE_MULT = 1.3f;

    private bool completed;
    private bool locked;

    private Color defaultColor;
    private Color currColor;
    private Color currStarColor;

    /// <summary>
    /// A non-null value means a blink loop is running, so StartBlink will not start a second one.
    /// StopBlink and Refresh set it back to null.
    /// </summary>
    private IEnumerator blinkRoutine;
    private float scaleUpSize;
    private string defaultSortingLayerName;
    private int chapterIndex;

    private bool fadingIn;
    private bool isActiveLevel;
    private bool isTransitioning;
    private bool confirmMode;

    private bool foundSecret;
    private bool showSecret;
 
    private Sprite starFillSprite;

    void Start()
    {
        // Only the x scale is read. Later scale writes use Vector3.one times this value, so y and
        // z take the x value.
        defaultSize = transform.localScale.x;
        chapterIndex = GameState.Instance.GetChapter(levelIndex);

        defaultColor = currColor = spriteRenderer.color;
        starSprite.color = currStarColor = completedColor;
        starFillSprite = starSprite.sprite;

        // With the title showing, scaleUpSize is not set here. ScaleUp_Internal computes it again
        // before it is used.
        if (!GameState.showTitle)
            SetupTransitions();

        // Setup runs before the fade starts, so FadeIn tweens toward the colors and scale that
        // Setup chose.
        Setup();

        if (GameState.showTitle)
            StartCoroutine(FadeIn(5.25f));
        else if (isActiveLevel)
            StartBlink();
    }

    private IEnumerator FadeIn(float delay)
    {
        float xPlanetStart = -0.84f;
        float xPlanetEnd = 0.56f;
        // Staggers planets by their x position. A planet at -0.84 waits no extra time, and one at
        // 0.56 waits 0.5 * (0.56 + 0.84) / 0.56 = 1.25 s more.
        float extraDelay = 0.5f * (transform.localPosition.x - xPlanetStart) / xPlanetEnd;

        // The collider stays off while the planet is invisible or fading, so clicks cannot change
        // its state mid-fade.
        collider2D.enabled = false;
        spriteRenderer.color = Util.SetAlpha(currColor, 0);

        fadingIn = true;
        starSprite.color = Util.SetAlpha(currStarColor, 0);

        yield return new WaitForSeconds(delay + extraDelay);

        var time = 1.0f;
        GameState.Instance.ColorTo(gameObject, currColor, time);

        var currScale = transform.localScale;
        // The planet starts at 1.5 times defaultSize and tweens back to the scale it had before.
        // That scale is the enlarged active size if Setup marked it active.
        transform.localScale = Vector3.one * defaultSize * 1.5f;
        LeanTween.scale(gameObject, currScale, time).setEase(LeanTweenType.easeInOutSine);

        GameState.Instance.ColorTo(starSprite.gameObject, currStarColor, time);

        yield return new WaitForSeconds(time);

        fadingIn = false;
        collider2D.enabled = true;

        if (isActiveLevel)
            StartBlink();
    }

    /// <summary>
    /// Jumps straight to the state FadeIn ends in. Refresh needs this because stopping coroutines
    /// can cut a fade short, which would leave the button transparent and its collider disabled.
    /// </summary>
    private void CancelFadeIn()
    {
        transform.localScale = Vector3.one * defaultSize;
        spriteRenderer.color = currColor;
        starSprite.color = currStarColor;

        fadingIn = false;
        collider2D.enabled = true;

        if (isActiveLevel)
            StartBlink();
    }

    void Update()
    {
        // Each frame, the resting alpha is multiplied by the chapter's button alpha. For example,
        // alpha 1 times 0.4 gives 0.4 on both the sprite and the star. Only alpha is written, so
        // the RGB set by blinks and highlights is kept.
        if (!fadingIn && !isTransitioning)
        {
            float colorAlpha = currColor.a;
            float buttonAlpha = ChapterPlanet.Instance.GetButtonAlpha(chapterIndex);
            float calculatedAlpha = colorAlpha * buttonAlpha;

            spriteRenderer.color = Util.SetAlpha(spriteRenderer.color, calculatedAlpha);
            starSprite.color = Util.SetAlpha(starSprite.color, calculatedAlpha);
        }
    }

    public void Refresh()
    {
        // StopAllCoroutines ends the blink loop without going through StopBlink. That is why
        // blinkRoutine is cleared by hand here; otherwise StartBlink would refuse to restart.
        StopAllCoroutines();
        blinkRoutine = null;
        CancelFadeIn();
        Setup();
        StartCoroutine(FadeIn(1.0f));
    }

    public void Setup()
    {
        // A planet restored as active is put into confirm mode without a sound, so one more click
        // plays it.
        if (GameState.Instance.IsActiveLevelIndex(levelIndex))
            SetActiveLevel(true, false);

        if (GameState.Instance.HasFoundSecret(levelIndex))
        {
            starSprite.gameObject.SetActive(true);
            starSprite.color = currStarColor = secretColor;
            // A found secret gets the filled star sprite saved in Start. ShowBlueStar uses
            // outlineSprite for a secret that has not been found.
            starSprite.sprite = starFillSprite;
            foundSecret = true;
        }

        if (GameState.Instance.IsLevelCompleted(levelIndex))
            starSprite.gameObject.SetActive(true);

        // SKIPPED looks the same as UNLOCKED. Complete runs after the secret check, so its star
        // color can take foundSecret into account.
        switch (GameState.Instance.saveData.levelStates[levelIndex])
        {
            case LEVEL_STATE.LOCKED:
                Locked();
                break;
            case LEVEL_STATE.UNLOCKED:
                Unlocked();
                break;
            case LEVEL_STATE.SKIPPED:
                Unlocked();
                break;
            case LEVEL_STATE.COMPLETED:
                Complete();
                break;
        }

        // After the game is finished, each unfound secret shows an outline star. When the player
        // comes from the last level, the star fades in after 5 seconds.
        if (GameState.Instance.HasFinishedGame() && GameState.Instance.HasSecret(levelIndex) && !foundSecret)
        {
            if (GameState.Instance.CameFromLastLevel())
                StartCoroutine(DelayedBlueStars());
            else
                ShowBlueStar(false);
        }
    }

    private void ShowBlueStar(bool fadeIn = false)
    {
        showSecret = true;
        starSprite.gameObject.SetActive(true);
        starSprite.sprite = outlineSprite;
        starSprite.color = currStarColor = secretColor;

        if (fadeIn)
        {
            starSprite.color = Util.SetAlpha(currStarColor, 0);
            GameState.Instance.ColorTo(starSprite.gameObject, currStarColor, 1.0f);
        }
    }

    private IEnumerator DelayedBlueStars()
    {
        yield return new WaitForSeconds(5f);
        ShowBlueStar(true);
    }
 
    /// <summary>
    /// OnMouseDown passes false here, so a press selects the planet without arming confirm mode.
    /// </summary>
    private void SetActiveLevel(bool shouldSetConfirm = false, bool playSound = true)
    {
        isActiveLevel = true;
        ChapterPlanet.Instance.SetActivePlanet(this);

        transform.localScale = Vector3.one * defaultSize * ACTIVE_SIZE_MULT;

        if (shouldSetConfirm)
            confirmMode = true;

        if (playSound)
            GameGUI.Instance.PlaySelectSound();
    }

    /// <summary>
    /// Undoes SetActiveLevel: it stops the blink, leaves confirm mode, restores the resting colors
    /// and returns to defaultSize.
    /// </summary>
    public void ClearActive()
    {
        StopBlink();
        
        confirmMode = false;
        isActiveLevel = false;
        Regular();
        transform.localScale = Vector3.one * defaultSize;
    }

    public void Locked()
    { 
        spriteRenderer.color = currColor = lockedColor;
        locked = true;
    }

    public void Unlocked()
    { 
        spriteRenderer.color = currColor = defaultColor;
        locked = false;
    }

    public void Complete()
    {
        spriteRenderer.color = currColor = completedColor;
        starSprite.color = currStarColor = foundSecret ? secretColor : currColor;
        completed = true;
        locked = false;
    }

    /// <summary>
    /// Only the sprite color is restored. The locked and completed flags keep their values.
    /// </summary>
    public void Reset()
    {
        spriteRenderer.color = currColor = defaultColor;
    }

	void OnMouseEnter()
    {
        // In settings or on a locked planet, nothing happens. Otherwise the player flag is set
        // even when the planet is active or transitioning.
        if (MainGUI.Instance.isInSettings || locked)
            return;

        GameState.Instance.player.isOverButtonPlanet = true;

        if (isActiveLevel || isTransitioning)
            return;

        StopBlink();

        Highlight();
    }

	void OnMouseExit()
    {
        if (MainGUI.Instance.isInSettings || locked)
            return;

        GameState.Instance.player.isOverButtonPlanet = false;

        if (isActiveLevel || isTransitioning)
            return;

        StartBlink();

        Regular();
    }

	/// <summary>
	/// Traced for a non-active planet: the press sets it active with confirm off, then
	/// OnMouseUpAsButton finds it active and turns confirm on. The second click's press returns
	/// early, and its release calls PlayLevel.
	/// </summary>
	void OnMouseDown()
    {
        if (MainGUI.Instance.isInSettings || locked)
            return;

        if (isActiveLevel)
            return;

        SetActiveLevel(false);
        StartBlink();
    }

    void OnMouseUpAsButton()
    {
        if (MainGUI.Instance.isInSettings || locked)
            return;

        // transitioningToLevel is shared through ChapterPlanet, so once any planet starts
        // PlayLevel, no other planet can start one.
        if (isTransitioning || ChapterPlanet.Instance.transitioningToLevel)
            return;

        if (!confirmMode)
        {
            if (!isActiveLevel)
            {
                SetActiveLevel(true);
                StartBlink();
            }
            else
            {
                confirmMode = true;
            }
        }
        else
        {
            StartCoroutine(PlayLevel());
        }
    }

    private void StartBlink()
    {
        // Blinking is only for the active level, and never during a scale-up or while a blink is
        // already running.
        if (!isActiveLevel || blinkRoutine != null || isTransitioning)
            return;

        blinkRoutine = Blink();
        StartCoroutine(blinkRoutine);
    }

    /// <summary>
    /// One cycle takes 2 * blinkTime. For a secret, the star blinks toward a half-way mix of
    /// secretColor and highlightColor instead of pure highlight.
    /// </summary>
    private IEnumerator Blink(float blinkTime = 1.0f)
    {
        Regular();

        while (true)
        {
            GameState.Instance.ColorTo(gameObject, highlightColor, blinkTime);

            var starHighlightColor = foundSecret || showSecret ? Color.Lerp(secretColor, highlightColor, 0.5f) : highlightColor;
            GameState.Instance.ColorTo(starSprite.gameObject, starHighlightColor, blinkTime);

            yield return new WaitForSeconds(blinkTime);

            GameState.Instance.ColorTo(gameObject, currColor, blinkTime);
            GameState.Instance.ColorTo(starSprite.gameObject, currStarColor, blinkTime);

            yield return new WaitForSeconds(blinkTime);
        }
    }

    private void StopBlink()
    {
        if (blinkRoutine != null)
        {
            StopCoroutine(blinkRoutine);

            // Stopping the color tweens leaves the colors mid-fade. Callers such as OnMouseEnter
            // and OnMouseExit then set Highlight or Regular.
            GameState.Instance.StopColorLerp(gameObject);
            GameState.Instance.StopColorLerp(starSprite.gameObject);

            blinkRoutine = null;
        }
    }

    private IEnumerator PlayLevel()
    {
        GameGUI.Instance.PlayConfirmSound();
        ChapterPlanet.Instance.transitioningToLevel = true;

        float time = 1.25f;
        if (blinkRoutine != null)
            StopCoroutine(blinkRoutine);

        GameState.Instance.StopColorLerp(gameObject);
        // The planet darkens to near-black over 0.5 s while it starts growing.
        GameState.Instance.ColorTo(gameObject, new Color(15.0f/255.0f, 15.0f/255.0f, 15.0f/255.0f), 0.5f);

        LevelState.Instance.MainMenuOutro();
        ScaleUp(time);

        // The extra 0.05 s lets ScaleUp_Internal finish and clear isTransitioning before the level
        // loads.
        yield return new WaitForSeconds(time + 0.05f);
        GameState.Instance.lastChapterIndex = chapterIndex;
        GameState.Instance.LoadLevel(levelIndex, false);
        ChapterPlanet.Instance.transitioningToLevel = false;
    }

	public void Highlight()
    {
		spriteRenderer.color = highlightColor;

        var starHighlightColor = foundSecret || showSecret ? Color.Lerp(secretColor, highlightColor, 0.5f) : highlightColor;
        starSprite.color = starHighlightColor;
    }

    public void Regular()
    {
        if (completed)
            spriteRenderer.color = completedColor;
        else
            spriteRenderer.color = defaultColor;

        // currStarColor is also reset here, so later blinks return the star to the secret or
        // completed color.
        starSprite.color = currStarColor = foundSecret || showSecret ? secretColor : completedColor;
    }

    public bool IsNear(Vector3 pos)
    {
        var diff = pos - transform.position;
        // Squared on both sides, so this tests for a distance under 0.35 without a square root.
        return diff.sqrMagnitude < 0.35f * 0.35f;
    }

    private void SetupTransitions()
    {
        // LevelState receives the position and the ratio of local scale to on-screen half-width,
        // and returns the scale needed for the transition.
        scaleUpSize = LevelState.Instance.GetTransitionScaleUpSize(transform.position, transform.localScale.x / spriteRenderer.bounds.extents.x);
    }
   
    public void ScaleUp(float time)
    {
        isTransitioning = true;
        StartCoroutine(ScaleUp_Internal(time));
    }

    private IEnumerator ScaleUp_Internal(float time)
    {
        iTween.Stop(gameObject);
        StopBlink();

        // The Effects sorting layer makes the growing planet draw above the other planets.
        spriteRenderer.sortingLayerName = "Effects";
        spriteRenderer.sortingOrder = 1;

        collider2D.enabled = false;

        scaleUpSize = LevelState.Instance.GetTransitionScaleUpSize(transform.position, transform.localScale.x / spriteRenderer.bounds.extents.x);
        LeanTween.scale(gameObject, Vector3.one * scaleUpSize, time).setEase(LeanTweenType.easeInSine);

        // The fill starts from the planet's current color, so its fade to transitionColor begins
        // without a jump. The star fades in half the time, so it disappears before the planet
        // finishes growing.
        fillSprite.color = spriteRenderer.color;
        GameState.Instance.ColorTo(fillSprite.gameObject, transitionColor, time);
        GameState.Instance.ColorTo(gameObject, transitionColor, time);
        GameState.Instance.ColorTo(starSprite.gameObject, transitionColor, time * 0.5f);

        yield return new WaitForSeconds(time);

        starSprite.enabled = false;
        isTransitioning = false;
    }

    private void SetText()
    {
        // Shows a one-based number: levelIndex 0 displays "1".
        text.text = (levelIndex + 1).ToString();
    }
}
