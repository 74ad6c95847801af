/*
 * Pooled flower that grows on a tree branch, counts toward tree totals and player score, and later
 * falls, is lost, or blows its petals into a star. Awake captures the prefab's default looks, and
 * OnEnable restores them, so a reused instance starts fresh. Setup stores the branch and kind
 * flags, then Setup_Internal optionally waits, registers the flower in GameState.fruit, picks its
 * star, plays a sound, colours and blooms it, and raises the counters. Lose and DieAndFallOff undo
 * those counters. After a win, StartWin schedules a blink that Update runs, and Blow_Internal
 * sends the petals to the star. RecycleMe detaches the flower and returns it through Recycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Fruit : LittleMissBehaviour
{
    /// <summary>
    /// Range for the random size multiplier applied in Setup_Internal; with defaultScale 1.0 the
    /// flower ends up between 0.9 and 1.4.
    /// </summary>
    const float MIN_SIZE = 0.9f;
    const float MAX_SIZE = 1.4f;

    /// <summary>
    /// Win blink timing: Update calls BlinkIn at startBlinkTime and BlinkOut BLINK_IN_TIME later.
    /// BLINK_OUT_TIME also paces the death fade and gates the blow sound after a win.
    /// </summary>
    const float BLINK_IN_TIME = 0.5f;
    const float BLINK_OUT_TIME = 1.5f;


    /// <summary>
    /// Awake records these renderers' defaults and OnEnable restores them; petals[0] and
    /// stamenFilaments[0] supply the colour and scale used for all of them.
    /// </summary>
    public SpriteRenderer[] petals;
    public SpriteRenderer stamenBase;
    public SpriteRenderer[] stamenFilaments;
    /// <summary>
    /// Petal tints picked by flower kind in Setup_Internal and BlowPetal; dropColor and
    /// stamenDropColor are applied by Update once the flower is lost.
    /// </summary>
    public Color bonusColor;
    public Color bonusGrowthColor;
    public Color reserveColor;
    public Color dropColor;
    public Color stamenDropColor;
    public Color secretColor;
    public Color secretStamenColor;
    public Color secretFilamentColor;

    public ParticleSystem bonusEffectPrefab;
    public AnimationCurve petalScaleCurve;

    /// <summary>
    /// Set by RecycleMe to stop a second recycle and checked first in Setup_Internal; OnEnable
    /// clears it.
    /// </summary>
    [HideInInspector]
    public bool recycled = false;
    /// <summary>
    /// True while Setup_Internal holds the flower at zero scale. Lose then only marks it lost
    /// without touching counters, because they have not been raised yet.
    /// </summary>
    [HideInInspector]
    public bool delaying = false;

    /// <summary>
    /// Set by Setup; the parent transform, tree counters and player are all reached through it.
    /// </summary>
    TreeBranch branch;

    /// <summary>
    /// Guards DieAndFallOff against running twice and makes Update skip the drop tint.
    /// </summary>
    bool fallingOff = false;
    bool lost = false;

    /// <summary>
    /// God-ray and growth flowers count as bonus in IsBonus; reserve and bonus flowers are left out
    /// of currentRegularFruitTotal.
    /// </summary>
    bool bonusFromGodRay = false;
    bool reserve = false;
    /// <summary>
    /// Once set by StartWin, Lose and DieAndFallOff blow the petals instead of losing the flower.
    /// </summary>
    bool startWin = false;

    bool bonusFromGrowth = false;
    /// <summary>
    /// Secret flowers score to the secret score instead of the fruit score and never take part in
    /// StartWin.
    /// </summary>
    bool bonusFromSecret = false;

    Color dieColor = new Color(0.1f, 0.1f, 0.1f);

    /// <summary>
    /// Defaults captured once in Awake and used by OnEnable, Bloom, BlinkOut and
    /// DieAndFallOff_Internal.
    /// </summary>
    float defaultScale;
    float defaultStamenScale;
    float defaultPetalScale;
    List<Vector3> defaultPetalPositions;
    List<Vector3> defaultPetalAngles;

    /// <summary>
    /// Size after the random multiplier; bonus flowers shrink back to it, and the blink and blow
    /// scale relative to it.
    /// </summary>
    float currScale;

    Sprite defaultSprite;
    Color defaultColor;
    Color defaultPetalColor;
    Color defaultFilamentColor;


    [HideInInspector]
    public float distOnBranch;

    /// <summary>
    /// Limits RedistEffect to one spawn per use of the instance.
    /// </summary>
    bool hasDoneRedistEffect = false;
    /// <summary>
    /// Makes Update apply the lost tint only once.
    /// </summary>
    bool hasSetLostColor = false;
    [HideInInspector]
    public bool isRed = false;

    bool isBlowing = false;

    [HideInInspector]
    public int id = -1;

    Star myStar;

    /// <summary>
    /// Shared by all flowers: raised once per registered flower and lowered on destroy, never below
    /// 0.
    /// </summary>
    public static int uniqueIdx = 0;

    /// <summary>
    /// Shared direction for sound variant 5, carried from one flower to the next.
    /// </summary>
    static bool ascending = true;
    /// <summary>
    /// Depths used by sound variant 0 for secret flowers and for scores above 12.
    /// </summary>
    static int[] randomSoundOrder = new int[]{14, 10, 12, 13, 11};

    /// <summary>
    /// Runs before any changes so the prefab's look can be restored on every reuse;
    /// prevPetalsColors is sized here for BlinkIn and BlinkOut.
    /// </summary>
    void Awake()
    {
        this.defaultSprite = this.stamenBase.sprite;
        this.defaultColor = this.stamenBase.color;

        this.currScale = this.defaultScale = this.transform.localScale.x;

        this.defaultStamenScale = this.stamenBase.transform.localScale.x;

        // Skipped for a prefab with no petals, so nothing indexes an empty array.
        if(this.petals.Length > 0)
        {
            this.defaultPetalScale = this.petals[0].transform.localScale.x;
            this.defaultPetalColor = this.petals[0].color;
        }

        this.defaultPetalPositions = new List<Vector3>(this.petals.Length);
        this.defaultPetalAngles = new List<Vector3>(this.petals.Length);

        for(int i=0; i<this.petals.Length; i++)
        {
            this.defaultPetalPositions.Add( this.petals[i].transform.localPosition );
            this.defaultPetalAngles.Add( this.petals[i].transform.localEulerAngles );
        }

        this.prevPetalsColors = new Color[this.petals.Length];

        if(this.stamenFilaments.Length > 0)
        {
            this.defaultFilamentColor = this.stamenFilaments[0].color;
        }
    }

    /// <summary>
    /// Keeps the shared id counter from going negative when more flowers are destroyed than were
    /// registered.
    /// </summary>
    void OnDestroy()
    {
        uniqueIdx--;
        if(uniqueIdx < 0)
        {
            uniqueIdx = 0;
        }
    }

    /// <summary>
    /// Runs on each activation, including reuse from the pool, and resets flags, renderers, scale,
    /// star and blink state. Sorting orders are not reset here because Bloom sets them again during
    /// setup.
    /// </summary>
    void OnEnable()
    {
        this.recycled = false;
        this.delaying = false;

        this.fallingOff = false;
        this.lost = false;
        this.hasDoneRedistEffect = false;

        this.bonusFromGodRay = false;
        this.reserve = false;
        this.startWin = false;

        this.stamenBase.sprite = this.defaultSprite;
        this.stamenBase.color = this.defaultColor;
        this.stamenBase.transform.localScale = Vector3.one * this.defaultStamenScale;

        for(int i=0; i<this.petals.Length; i++)
        {
            // Petals are moved, faded and scaled by BlowPetal, so position, angle, scale and
            // colour are all put back.
            this.petals[i].gameObject.SetActive(true);

            this.petals[i].transform.localScale = Vector3.one * this.defaultPetalScale;
            this.petals[i].color = this.defaultPetalColor;

            this.petals[i].transform.localPosition = this.defaultPetalPositions[i];
            this.petals[i].transform.localEulerAngles = this.defaultPetalAngles[i];
        }

        for(int i=0; i<this.stamenFilaments.Length; i++)
        {
            // Blow_Internal hides the filaments, so they are shown again here.
            this.stamenFilaments[i].gameObject.SetActive(true);

            this.stamenFilaments[i].color = this.defaultFilamentColor;
        }

        this.transform.localScale = Vector3.one * this.defaultScale;

        this.hasSetLostColor = false;
        this.isRed = false;
        this.isBlowing = false;

        this.myStar = null;

        this.blinkRoutine = null;
        // -1 means no blink is pending, which is what Update checks.
        this.startBlinkTime = -1;
        this.isBlinkingIn = false;
    }

    /// <summary>
    /// Stores the inputs and starts Setup_Internal; delay postpones the growth. The branch must be
    /// non-null, since Setup_Internal reads its container and tree.
    /// </summary>
    public void Setup(TreeBranch _branch, float _distOnBranch, bool _bonusFromGodRay = false, bool _reserve = false, float delay = 0, bool _bonusFromGrowth = false,
            bool _bonusFromSecret = false)
    {
        this.branch = _branch;
        this.distOnBranch = _distOnBranch;

        this.bonusFromGodRay = _bonusFromGodRay;
        this.reserve = _reserve;

        this.bonusFromGrowth = _bonusFromGrowth;

        this.bonusFromSecret = _bonusFromSecret;

        StartCoroutine(Setup_Internal(delay));
    }
    IEnumerator Setup_Internal(float delay = 0)
    {
        // A flower recycled before this coroutine started does nothing.
        if(this.recycled) yield break;

        // Example: defaultScale 1.0 times a roll of 1.2 gives currScale 1.2.
        this.transform.localScale = Vector3.one * this.defaultScale * Random.Range(MIN_SIZE, MAX_SIZE);

        this.transform.parent = this.branch.containerTransform;

        this.currScale = this.transform.localScale.x;

        // Hides the flower at zero scale for the delay, restores its size, then checks again
        // whether it may still appear.
        if(delay > 0)
        {
            //wait until its time to start growing
            this.delaying = true;

            Vector3 scale = this.transform.localScale;
            this.transform.localScale = Vector3.zero;
            yield return new WaitForSeconds(delay);

            this.transform.localScale = scale;
            this.delaying = false;

            // The flower may have been lost, may be falling, or the branch may no longer accept
            // fruit during the wait.
            if(this.lost || this.fallingOff || !this.branch.CanStillSpawnFruit(this.bonusFromGrowth))
            {
                RecycleMe();
                yield break;
            }
            if(this.bonusFromGodRay && !this.branch.IsInGodRay())
            {
                RecycleMe();
                yield break;
            }
        }

        if(this.bonusFromGodRay)
        {
            this.branch.HighlightGodray();
        }

        // The id is taken only after the checks, so flowers recycled during their delay consume
        // none.
        this.id = uniqueIdx;
        uniqueIdx++;

        GameState.Instance.fruit.Add(this);

        // With no starsScore, myStar stays null.
        if(LevelState.Instance.starsScore != null)
        {
            this.myStar = LevelState.Instance.starsScore.GetStar(this.id, this.bonusFromSecret);
        }

        PlaySound();

        this.transform.eulerAngles = new Vector3( Random.Range(-10.0f, 55.0f),
                            Random.Range(-55.0f, 55.0f),
                            Random.Range(0.0f, 360.0f) );

        // Bonus flowers start at twice defaultScale and shrink to currScale over 1 s; for example
        // 2.0 shrinks to 1.2.
        if(this.bonusFromGodRay)
        {
            SetPetalsColor(bonusColor);
            this.transform.localScale = Vector3.one * defaultScale * 2.0f;
            LeanTween.scale(gameObject, Vector3.one * this.currScale, 1.0f );
        }
        else if(this.reserve)
        {
            SetPetalsColor(reserveColor);
        }
        else if(this.bonusFromGrowth)
        {
            SetPetalsColor(bonusGrowthColor);
            this.transform.localScale = Vector3.one * defaultScale * 2.0f;
            LeanTween.scale(gameObject, Vector3.one * this.currScale, 1.0f );
        }
        else if(this.bonusFromSecret)
        {
            // A secret flower reveals its star and uses its own petal, stamen and filament
            // colours.
            this.myStar.Reveal();

            SetPetalsColor(this.secretColor);
            this.stamenBase.color = this.secretStamenColor;
            for(int i=0; i<this.stamenFilaments.Length; i++)
            {
                this.stamenFilaments[i].color = this.secretFilamentColor;
            }
        }

        // Lose undoes these increments under the same conditions, so the two sets must stay
        // matched.
        this.branch.tree.currentFruitTotal++;

        if(!this.reserve && !this.bonusFromGodRay && !this.bonusFromGrowth)
        {
            branch.tree.currentRegularFruitTotal++;
        }

        if(!this.isRed && !this.bonusFromSecret)
        {
            this.branch.tree.player.UpdateFruitScore(1);
        }

        if(this.bonusFromSecret)
        {
            this.branch.tree.player.UpdateSecretScore(1);
        }

        // Flowers that grow after the level is won start blinking straight away.
        if(LevelState.Instance.HasWonLevel()) StartWin();

        Bloom();


        //auto pop secret bonus petals after a short random wait, except for if the game has ended
        if(this.bonusFromSecret && !GameState.Instance.HasFinishedGame() )
        {
            //add in randomness based off the frame count
            Util.SetRandomSeed(Time.frameCount);

            // Secret flowers blow on their own after 1.33 to 2.5 s.
            float rndWaitTime = Random.Range(1.33f, 2.5f);
            yield return new WaitForSeconds(rndWaitTime);

            StartCoroutine(Blow_Internal());
        }

        // A second start of Blow_Internal returns at once if the flower is already blowing.
        if(LevelState.Instance.autoReleasePetals)
        {
            yield return new WaitForSeconds(Random.Range(2.0f, 5.0f));

            StartCoroutine(Blow_Internal());
        }
    }

    /// <summary>
    /// A time of 0 or less sets the colour at once; otherwise GameState.ColorTo fades each petal
    /// over that time.
    /// </summary>
    void SetPetalsColor(Color color, float time = 0.0f)
    {
        if(time <= 0.0f)
        {
            for(int i=0; i<petals.Length; i++)
            {
                petals[i].color = color;
            }
        }
        else
        {
            for(int i=0; i<petals.Length; i++)
            {
                GameState.Instance.ColorTo(petals[i].gameObject, color, time);
            }
        }
    }

    /// <summary>
    /// Grows the stamen from 0.25 to its current scale over 0.6 to 1.2 s. The petals are snapped to
    /// x 90 and then opened to baseAngle ±10 over the same time.
    /// </summary>
    void Bloom()
    {
        float scaleTime = Random.Range(0.6f, 1.2f);
        Vector3 targetScale = stamenBase.transform.localScale;
        stamenBase.transform.localScale = Vector3.one * 0.25f;
        LeanTween.scale( stamenBase.gameObject, targetScale, scaleTime ).setEase( LeanTweenType.easeInOutQuad );

        float baseAngle = Random.Range(10.0f, 30.0f);
        foreach(SpriteRenderer s in petals)
        {
            Vector3 angle = s.transform.localEulerAngles;
            angle.x = 90.0f;

            s.transform.localEulerAngles = angle;

            angle.x = baseAngle + Random.Range(-10.0f, 10.0f);

            // Petals with world z above 0 are darkened and shrunk toward 0.55, fully so at z 0.01.
            // At z 0.005 the scale is halfway between defaultPetalScale and 0.55; Lerp clamps
            // beyond 0.01.
            float relDist = s.transform.position.z;
            // A 0.9 blend toward the petal colour, i.e. 10% darker.
            Color cTarget = Color.Lerp(Color.black, s.color, 0.9f);
            if(relDist > 0)
            {
                s.color = Color.Lerp(s.color, cTarget, relDist/0.01f);
                s.transform.localScale = Mathf.Lerp(defaultPetalScale, 0.55f, relDist/0.01f) * Vector3.one;
            }

            LeanTween.rotateLocal( s.gameObject, angle, scaleTime ).setEase( LeanTweenType.easeInOutQuad );
        }

        //occasionally, have the flower show in the background (but NOT on the first level)
        if( !GameState.Instance.IsFirstLevel() && Random.value < 0.05f)
        {
            foreach(SpriteRenderer s in petals)
            {
                s.sortingOrder = -5;
            }

            this.stamenBase.sortingOrder = -6;
            for(int i=0; i<this.stamenFilaments.Length; i++)
            {
                this.stamenFilaments[i].sortingOrder = -7;
            }
        }
        else
        {
            // Otherwise it is drawn above the branch: petals at +5, stamen at +6 and filaments at
            // +7, so the filaments end up on top.
            foreach(SpriteRenderer s in petals)
            {
                s.sortingOrder = branch.renderer.sortingOrder + 5;
            }

            this.stamenBase.sortingOrder = branch.renderer.sortingOrder + 6;
            for(int i=0; i<this.stamenFilaments.Length; i++)
            {
                this.stamenFilaments[i].sortingOrder = branch.renderer.sortingOrder + 7;
            }
        }
    }

    /// <summary>
    /// Picks clip and pitch by GameState.flowerSoundVariant; soundDepth starts as the player's
    /// fruit score. Variants outside 0 to 5 keep the previous clip and pitch.
    /// </summary>
    void PlaySound()
    {
        //add in randomness based off the frame count
        Util.SetRandomSeed( Time.frameCount );

        float sampleRate = 0.5f;
        int soundDepth = GameState.Instance.player.fruitScore;
        switch(GameState.flowerSoundVariant)
        {
            case 0:
                //Use the same noise clips, but play each at a different pitch.  Score based, in order.
                audio.clip = LevelState.Instance.fruitClips[0];
                if(bonusFromGodRay)
                {
                    audio.clip = LevelState.Instance.fruitBonusClips[0];
                }
                else if(bonusFromSecret)
                {
                    soundDepth = randomSoundOrder[id%randomSoundOrder.Length];
                    audio.clip = LevelState.Instance.fruitSecretClips[0];
                }

                // Depths above 12 are folded back into randomSoundOrder by soundDepth modulo 5.
                if(soundDepth > 12) soundDepth = randomSoundOrder[soundDepth%randomSoundOrder.Length];
                // Pitch doubles every 5 steps: depth 5 gives 1.0 and depth 10 gives 2.0.
                audio.pitch = sampleRate * Mathf.Pow(2.0f, soundDepth/5.0f);
                break;
            case 1:
                //Play one of the noises at an original pitch.  Random order.
                audio.pitch = 1.0f;
                audio.clip = LevelState.Instance.fruitClips[ Random.Range(0, LevelState.Instance.fruitClips.Length) ];

                break;
            case 2:
                //Play each of the noise clips in turn.  Score based, in cycling order.
                int variantIdx = soundDepth%LevelState.Instance.fruitClips.Length;
                audio.clip = LevelState.Instance.fruitClips[variantIdx];

                break;
            case 3:
                soundDepth = id;

                // The first pass over the clips plays at pitch 0.5 and the second at 1.0. Past
                // that, a random clip keeps the previous pitch.
                if(soundDepth < LevelState.Instance.fruitClips.Length*2)
                {
                    //Use all the low noises in order, then all the high noises.  Id based.
                    variantIdx = soundDepth%LevelState.Instance.fruitClips.Length;

                    audio.pitch = 0.5f;

                    if(soundDepth >= LevelState.Instance.fruitClips.Length)
                    {
                        audio.pitch = 1.0f;
                    }
                }
                else
                {
                    //Use random noise clips.  Id based.
                    variantIdx = Random.Range(0, LevelState.Instance.fruitClips.Length);
                }

                audio.clip = LevelState.Instance.fruitClips[variantIdx];

                break;
            case 4:
                //Make a tonal scale with the noises.  Score based, in ascending order.
                int sampleRateIdx = soundDepth/LevelState.Instance.fruitClips.Length;
                variantIdx = soundDepth%LevelState.Instance.fruitClips.Length;

                audio.pitch = 0.5f * Mathf.Pow(2.0f, sampleRateIdx);
                audio.clip = LevelState.Instance.fruitClips[variantIdx];

                break;
            case 5:
                soundDepth = id;

                //Make a tonal scale with the noises.  Id based, ping pong order.
                sampleRateIdx = (int)Mathf.PingPong((float)soundDepth / (float)LevelState.Instance.fruitClips.Length, 3.0f);


                //fixing the time when the sample rate index changes directions -- increment or de-increment
                if(ascending && sampleRateIdx == 3)
                {
                    ascending = false;
                    sampleRateIdx = 2;
                }
                else if(!ascending && sampleRateIdx == 0)
                {
                    ascending = true;
                }

                variantIdx = soundDepth%LevelState.Instance.fruitClips.Length;

                if(!ascending)
                {
                    variantIdx = LevelState.Instance.fruitClips.Length - variantIdx - 1;
                }

                audio.pitch = 0.5f * Mathf.Pow(2.0f, sampleRateIdx);
                audio.clip = LevelState.Instance.fruitClips[variantIdx];

                break;
        }

        audio.volume = Random.Range(0.15f, 0.3f);

        audio.Play();
    }

    /// <summary>
    /// Applies the lost tint once and advances the win blink in two steps.
    /// </summary>
    void Update()
    {
        if(this.lost && !this.hasSetLostColor)
        {
            // Falling flowers skip this because DieAndFallOff_Internal gives them dieColor.
            if(!this.fallingOff)
            {
                SetPetalsColor(this.dropColor, 0.5f);
                this.stamenBase.color = this.stamenDropColor;
            }
            this.hasSetLostColor = true;
        }

        // On the first frame at or after startBlinkTime, BlinkIn runs; BLINK_IN_TIME later,
        // BlinkOut runs and clears the pending time.
        if(this.startBlinkTime != -1 && Time.time >= startBlinkTime)
        {
            if(!this.isBlinkingIn)
            {
                this.isBlinkingIn = true;
                BlinkIn();
            }
            else if(Time.time >= startBlinkTime + BLINK_IN_TIME)
            {
                this.isBlinkingIn = false;
                this.startBlinkTime = -1.0f;

                BlinkOut();
            }
        }
    }

    public bool RedistEffect(Fruit targetFruit, float time)
    {
        // Only a lost, non-bonus flower sends one effect, at most once a use; OnEnable resets
        // hasDoneRedistEffect.
        if(!this.lost || this.hasDoneRedistEffect) return false;
        if(this.IsBonus()) return false;
        if(targetFruit == null) return false;

        // Each link to the prefab is checked, so a detached flower returns false rather than
        // throwing.
        if(this.branch == null || this.branch.tree == null || this.branch.tree.parms.fruitRedistEffectPrefab == null) return false;

        // The pooled effect starts at this flower and is pointed at targetFruit over the given
        // time.
        FruitRedistEffect redistEffect = this.branch.tree.parms.fruitRedistEffectPrefab.Spawn(this.transform.position, Quaternion.identity);
        redistEffect.Setup(targetFruit, time);

        this.hasDoneRedistEffect = true;

        return true;
    }

    public bool IsReserve()
    {
        return this.reserve;
    }

    /// <summary>
    /// Only god-ray and growth flowers count; secret and reserve flowers return false.
    /// </summary>
    public bool IsBonus()
    {
        return this.bonusFromGodRay || this.bonusFromGrowth;
    }


    /// <summary>
    /// Does nothing for red or already falling flowers. After a win, a flower that is not blowing
    /// yet blows instead of falling, though fallingOff is still set.
    /// </summary>
    public void DieAndFallOff(bool isFromDecay = false)
    {
        if(this.isRed || this.fallingOff) return;

        this.fallingOff = true;

        if(!this.isBlowing)
        {
            // The stamen darkens to a random grey between black and 0.5.
            this.stamenBase.color = Color.Lerp( Color.black, new Color(0.5f, 0.5f, 0.5f), Random.value );

            if(startWin)
            {
                StartCoroutine( Blow_Internal() );
                return;
            }
        }

        StartCoroutine( DieAndFallOff_Internal(isFromDecay) );
    }
    IEnumerator DieAndFallOff_Internal(bool isFromDecay = false)
    {
        // Decay deaths skip the short random stagger.
        if(!isFromDecay)
        {
            yield return new WaitForSeconds( Random.Range(0, 0.2f) );
        }

        // Passing true counts the flower as lost without adding to the reserve.
        Lose(true);

        float dist = 10.0f;
        Vector3 fallPos = transform.position - Vector3.up * dist;

        // Drift grows with wind strength: wind 50 gives half of 60 to 80, about 30 to 40, plus ±1,
        // with the sign taken from the wind. Wind of 100 or more gives the full amount.
        float deltaX = Mathf.Lerp(0, Random.Range(60.0f, 80.0f), Mathf.Abs(LevelState.Instance.wind.x)/100.0f) + Random.Range(-1.0f, 1.0f);
        deltaX *= (LevelState.Instance.wind.x < 0) ? -1.0f : 1.0f;

        // In wind-volume levels, a branch outside any volume only drifts by ±1.
        if(LevelState.Instance.IsWindVolumes() && this.branch.windVolume == null)
        {
            deltaX = Random.Range(-1.0f, 1.0f);
        }

        fallPos.x = this.transform.position.x + deltaX;

        // With dist 10 this is sqrt(80/9.81), about 2.86 s.
        float time = Mathf.Sqrt(8.0f * dist / 9.81f);
        LeanTween.rotateZ(gameObject, Random.Range(-360.0f, 360.0f), time+1.0f).setEase( LeanTweenType.easeInQuad );

        // dieTime is 1 for decay and 1.5 otherwise. Colour and scale fade over dieTime*1.5 (1.5 or
        // 2.25 s), while the petals close over dieTime.
        float dieTime = isFromDecay ? 1.0f : BLINK_OUT_TIME;

        SetPetalsColor(this.dieColor, dieTime * BLINK_OUT_TIME);
        this.stamenBase.color = this.dieColor;


        //scale down
        LeanTween.scale(gameObject, Vector3.one * 0.1f, dieTime * BLINK_OUT_TIME).setEase( LeanTweenType.easeInOutQuad );

        //petals close
        float closeAngle = Random.Range(60.0f, 80.0f);
        foreach(SpriteRenderer s in petals)
        {
            Vector3 angle = s.transform.localEulerAngles;
            angle.x = closeAngle + Random.Range(-10.0f, 10.0f);

            float relDist = s.transform.position.z;
            if(relDist > 0)
            {
                s.transform.localScale = Mathf.Lerp(defaultPetalScale, 0.55f, relDist/0.01f) * Vector3.one;
            }

            LeanTween.rotateLocal( s.gameObject, angle, dieTime ).setEase( LeanTweenType.easeInOutQuad );
        }


        //move
        if(!isFromDecay) yield return new WaitForSeconds(dieTime);

        // Leaving the branch list and the parent first makes the fall a world-space move.
        if(this.branch != null) this.branch.myFruit.RemoveSwapLast(this);
        this.transform.parent = null;

        LeanTween.move(gameObject, fallPos, time).setEase( LeanTweenType.easeInQuad );

        yield return new WaitForSeconds(time);

        RecycleMe();
    }

    /// <summary>
    /// Waits 5 to 10 s, fades the stamen to clear over 3 s, then recycles.
    /// </summary>
    IEnumerator Cleanup()
    {
        yield return new WaitForSeconds(Random.Range(5.0f, 10.0f));

        GameState.Instance.ColorTo(stamenBase.gameObject, Color.clear, 3.0f);

        yield return new WaitForSeconds(3.0f);

        RecycleMe();
    }

    /// <summary>
    /// Does nothing without a branch or when already lost; after a win it blows instead.
    /// </summary>
    public void Lose(bool isFallingOff = false)
    {
        if(this.branch == null || this.lost) return;

        if(this.startWin)
        {
            StartCoroutine(Blow_Internal());
            return;
        }

        this.lost = true;

        // While delaying, the flag alone is enough: Setup_Internal sees it after its wait and
        // recycles without raising counters.
        if(this.delaying) return;

        // Only losses that are not falls return a flower to the tree's reserve.
        if(!isFallingOff) Reserve();

        // Mirrors the increments in Setup_Internal.
        branch.tree.currentFruitTotal--;

        if(!this.reserve && !this.bonusFromGodRay && !this.bonusFromGrowth)
        {
            branch.tree.currentRegularFruitTotal--;
        }

        if(!this.isRed && !this.bonusFromSecret)
        {
            this.branch.tree.player.UpdateFruitScore(-1);
        }

        if(this.bonusFromSecret)
        {
            this.branch.tree.player.UpdateSecretScore(-1);
        }
    }

    void Reserve()
    {
        // Bonus flowers never feed the reserve.
        if(IsBonus()) return;   //this is to keep the bonus flowers from spawning again (they would only look like a bug)

        // Non-reserve flowers on minibranches deeper than the tree's maxDepth do not feed the
        // reserve.
        if( this.branch.IsOnMinibranch() && this.branch.depth > branch.tree.maxDepth && !this.reserve) return;

        this.branch.tree.FruitReserveAdd(1);
    }

    /// <summary>
    /// Lost, falling and secret flowers are skipped. The others are counted as cashed in and blink
    /// 0 to 0.5 s later through Update.
    /// </summary>
    public void StartWin()
    {
        if(this.fallingOff || this.lost) return;

        if(this.bonusFromSecret) return;

        this.startWin = true;
        this.branch.tree.UpdateFruitCashedIn(1);

        startBlinkTime = Time.time + Random.Range(0.0f, 0.5f);
    }

    public void FinishWinLevel()
    {
        StartCoroutine( Blow_Internal() );
    }

    /// <summary>
    /// Stopped by Blow_Internal when set; OnEnable clears it.
    /// </summary>
    IEnumerator blinkRoutine = null;
    float startBlinkTime = -1;
    /// <summary>
    /// Petal colours saved by BlinkIn for BlinkOut to restore.
    /// </summary>
    Color[] prevPetalsColors;

    bool isBlinkingIn = false;
    /// <summary>
    /// Grows the flower to 1.75 times currScale. The stamen moves 75% toward white, and every petal
    /// moves 50% toward white based on petal 0's colour, so at least one petal is needed.
    /// </summary>
    void BlinkIn()
    {
        Color prevStamenColor = this.stamenBase.color;
        for(int i=0; i<this.prevPetalsColors.Length; i++)
        {
            this.prevPetalsColors[i] = this.petals[i].color;
        }

        Color blinkStamenColor = Color.Lerp(prevStamenColor, Color.white, 0.75f);
        Color blinkPetalsColor = Color.Lerp(prevPetalsColors[0], Color.white, 0.5f);

        Vector3 scale = Vector3.one * this.currScale * 1.75f;
        LeanTween.scale(gameObject, scale, BLINK_IN_TIME);

        GameState.Instance.ColorTo(this.stamenBase.gameObject, blinkStamenColor, BLINK_IN_TIME);
        for(int i=0; i<this.petals.Length; i++)
        {
            GameState.Instance.ColorTo(this.petals[i].gameObject, blinkPetalsColor, BLINK_IN_TIME);
        }
    }
    /// <summary>
    /// Returns to currScale over BLINK_OUT_TIME. The stamen goes to defaultColor rather than its
    /// colour before the blink.
    /// </summary>
    void BlinkOut()
    {
        LeanTween.scale(gameObject, Vector3.one * this.currScale, BLINK_OUT_TIME);

        GameState.Instance.ColorTo(this.stamenBase.gameObject, this.defaultColor, BLINK_OUT_TIME);
        for(int i=0; i<this.petals.Length; i++)
        {
            GameState.Instance.ColorTo(this.petals[i].gameObject, prevPetalsColors[i], BLINK_OUT_TIME);
        }
    }
    /// <summary>
    /// The isBlowing guard makes repeated calls harmless. Each petal flies on its own coroutine and
    /// the filaments are hidden.
    /// </summary>
    IEnumerator Blow_Internal()
    {
        if(this.isBlowing) yield break;
        this.isBlowing = true;

        for(int i=0; i<this.petals.Length; i++)
        {
            StartCoroutine( BlowPetal(this.petals[i]) );
        }

        for(int i=0; i<this.stamenFilaments.Length; i++)
        {
            this.stamenFilaments[i].gameObject.SetActive(false);
        }

        // Secret flowers always play the blow sound; others do so with a 50% chance once
        // BLINK_OUT_TIME has passed since the win.
        if( this.bonusFromSecret ||
            (LevelState.Instance.HasWonLevel() && Time.time > LevelState.Instance.GetWinTime() + BLINK_OUT_TIME && Random.value < 0.5f) )
        {
            if(audio.isPlaying)
            {
                audio.Stop();
            }

            audio.clip = LevelState.Instance.fruitBlowClip;

            audio.volume = Random.Range(0.1f, 0.3f);
            audio.pitch = Random.Range(0.75f, 1.25f);

            audio.Play();
        }

        yield return new WaitForSeconds(1.0f);

        float time = 1.0f;

        if(this.blinkRoutine != null) StopCoroutine(blinkRoutine);
        GameState.Instance.StopColorLerp(this.stamenBase.gameObject);
        // After 1 s, the stamen fades to transparent white and grows to 6 times currScale over 1
        // s.
        GameState.Instance.ColorTo(this.stamenBase.gameObject, new Color(1,1,1,0), time);

        LeanTween.scale( stamenBase.gameObject, Vector3.one * this.currScale * 6.0f, time );

        yield return new WaitForSeconds(8.0f);

        // isBlowing is cleared first because RecycleMe only detaches a blowing flower.
        this.isBlowing = false;

        RecycleMe();

    }

    /// <summary>
    /// Each petal waits at random, then flies along a curved path to myStar, shrinks and fades, and
    /// finally feeds the star.
    /// </summary>
    IEnumerator BlowPetal(SpriteRenderer petal)
    {
        // The longest wait grows with score: score 30 gives lerp(2.5, 6, 0.5) = 4.25 s, capped at
        // 6 s from score 60.
        float maxWaitTime = Mathf.Lerp(2.5f, 6.0f, GameState.Instance.player.fruitScore/60.0f);
        float waitTime = Random.Range(0, maxWaitTime);

        if(GameState.Instance.IsFirstLevel())
        {
            waitTime = Random.Range(0, 4.0f);
        }

        yield return new WaitForSeconds(waitTime);

        if(this.bonusFromGodRay)
        {
            petal.color = bonusColor.SetAlpha( Random.Range(0.66f, 1.0f) );
        }
        else if(this.bonusFromGrowth)
        {
            petal.color = bonusGrowthColor.SetAlpha( Random.Range(0.66f, 1.0f) );
        }
        else if(this.bonusFromSecret)
        {
            petal.color = secretColor.SetAlpha( Random.Range(0.66f, 1.0f) );
        }
        else
        {
            petal.color = new Color(1.0f, 1.0f, 1.0f, Random.Range(0.66f, 1.0f) );
        }

        Vector3 targetPos;

        targetPos = myStar.transform.position;

        float dist = Vector2.Distance(targetPos, petal.transform.position);
        float speed = Random.Range(1.4f, 2.0f);

        if(GameState.Instance.IsFirstLevel())
        {
            speed = Random.Range(0.5f, 1.0f);
        }
        else
        {
            // Speed scales from ×1 at distance 2 to ×3 at distance 17; distance 9.5 gives ×2, and
            // Lerp clamps outside that range.
            speed *= Mathf.Lerp(1.0f, 3.0f, (dist-2.0f)/15.0f);
        }

        float time = dist / speed;

        Vector2 diff = targetPos - petal.transform.position;
        Vector2 perp = Util.PerpindicularUnitVector(diff, true);


        // Wind 25 gives 0.165 and wind of 50 or more gives 0.33, with the sign following the wind;
        // the result is then negated.
        float windFactor = (LevelState.Instance.wind.x >= 0) ? Mathf.Lerp(0, 0.33f, LevelState.Instance.wind.x/50.0f) : Mathf.Lerp(0, -0.33f, (-LevelState.Instance.wind.x)/50.0f);

        windFactor *= -1.0f;

        // Control points sit 25 to 40% and 60 to 75% of the way to the star, pushed sideways by
        // dist × (±0.03 to 0.1 + windFactor).
        Vector3 midPoint1 = petal.transform.position + (Vector3)(Random.Range(0.25f, 0.4f) * diff);
        midPoint1 += (Vector3)(dist * (Util.RandomSign()*Random.Range(0.03f, 0.1f) + windFactor) * perp);

        Vector3 midPoint2 = petal.transform.position + (Vector3)(Random.Range(0.6f, 0.75f) * diff);
        midPoint2 += (Vector3)(dist * (Util.RandomSign()*Random.Range(0.03f, 0.1f) + windFactor) * perp);

        //make a base/curve path to the destination -- everyone randomized
        LTBezierPath ltPath = new LTBezierPath(new Vector3[] {
            petal.transform.position,
            midPoint1,
            midPoint2,
            targetPos
        });

        LeanTween.move(petal.gameObject, ltPath.pts, time).setEase( LeanTweenType.easeInSine );


        // Shrinks the petal to zero along petalScaleCurve over the whole flight.
        LeanTween.scale(petal.gameObject, petal.transform.localScale * 0.0f, time).setEase( petalScaleCurve );

        // Half the petals start fading at 15% of the flight. The rest spin and start fading at
        // 75%, and the fade itself lasts 25%.
        bool isSimple = Random.value > 0.5f;
        if(isSimple)
        {
            yield return new WaitForSeconds(0.15f * time);
        }
        else
        {
            //quick spin, for some of them -- always a little off center from the star
            StartCoroutine(RotatePetalAround(petal, time, speed));

            yield return new WaitForSeconds(0.75f * time);
        }

        GameState.Instance.ColorTo(petal.gameObject, petal.color.SetAlpha(0.0f), 0.25f * time);

        this.myStar.FeedPetal();
    }

    /// <summary>
    /// Each frame, turns the petal about the z axis around a point 0.035 below its current
    /// position, at speed × 275 to 325 degrees per second, until time has passed.
    /// </summary>
    IEnumerator RotatePetalAround(SpriteRenderer petal, float time, float speed)
    {
        float t = 0.0f;
        float rotSpeed = speed * Random.Range(275.0f, 325.0f);

        while(t <= time)
        {
            t += Time.deltaTime;
            petal.transform.RotateAround(petal.transform.position + new Vector3(0, -0.035f, 0), Vector3.forward, rotSpeed * Time.deltaTime);
            yield return null;
        }
    }

    public void RecycleMe()
    {
        if(this.recycled) return; //use a flag to prevent double-recycling

        // While blowing, the flower only leaves its parent; Blow_Internal calls again once it has
        // finished.
        if(this.isBlowing)
        {
            this.transform.parent = null;
            return;
        }

        if(this.branch != null) this.branch.myFruit.RemoveSwapLast(this);
        this.transform.parent = null;

        StopAllCoroutines(); //important for cleanup to run correctly

        GameState.Instance.StopColorLerp(this.stamenBase.gameObject);

        // Flagged before leaving the global list and returning to the pool, so repeated calls stop
        // at the first check.
        this.recycled = true;
        GameState.Instance.fruit.RemoveSwapLast(this);
        this.Recycle();
    }
}
