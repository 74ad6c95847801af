/*
 * Plays the infection stinger at a random pitch, fading it in over one second and ducking the
 * music. A poller then fades it out over three seconds once no trees are infected or ten seconds
 * have passed, and restores the music. isPlayingInfectLoop stays true until the clip has fully
 * stopped, which blocks a restart. FadeOutCivEnd stops the poller and sets disabled, which blocks
 * later calls for good. WinLevel lowers a playing loop to DUCK_VOLUME.
 */
using UnityEngine;
using System.Collections;

public class InfectStinger : LittleMissBehaviour {
	
	private const float DUCK_VOLUME = 0.3f;
    
    [HideInInspector] public bool isPlayingInfectLoop;
    
	private float defaultVolume;

    private bool disabled;
	
	public void InfectLoopSound() {
		if(isPlayingInfectLoop || disabled) {
			return;
		}
		isPlayingInfectLoop = true;
        
        // defaultVolume is fixed at 0.8 here and is the level DuckOut returns to. Until this
        // method first runs it is 0.
        audio.volume = defaultVolume = 0.8f;
        //set a random pitch for the infection stinger so players don't get "baby's first infection" syndrome.
        audio.pitch = Random.Range(0.75f, 1.25f);
        audio.Play();
        // The volume is zeroed after Play so the tween ramps it from silence up to 0.8 over one
        // second.
        audio.volume = 0f;
        iTween.AudioTo(gameObject, iTween.Hash("name", "LevelState_audioTo", "volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", 1f));
        
        StartCoroutine(StopInfectLoopSound());
        
        // The music is ducked only when a Music instance exists and the sfx toggle is on. The same
        // check guards DuckOut below.
        if(Music.Instance!=null && GameState.Instance.saveData.sfxToggle) {
            Music.Instance.DuckIn(1, 0.2f);
        }        
	}

	private IEnumerator StopInfectLoopSound() {
        yield return new WaitForSeconds(0.1f);

        float startTime = Time.time;

        while(true) {
            // If trees stay infected, the fade starts about 10.1 s after the loop began, and the
            // clip stops about 3 s later.
            if(!GameState.Instance.TreesInfected() || Time.time-startTime>=10f) {
                // Stops the fade-in tween if it is still running, so it does not fight the
                // fade-out.
                iTween.Stop(gameObject);                   
                iTween.AudioTo(gameObject, iTween.Hash("name", "LevelState_audioTo", "volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 3f));
                if(Music.Instance!=null && GameState.Instance.saveData.sfxToggle) {
                    Music.Instance.DuckOut(3);
                }
                
                yield return new WaitForSeconds(3);
                
                audio.Stop();
                // The flag is cleared only after Stop, so InfectLoopSound cannot restart the clip
                // during the fade.
                isPlayingInfectLoop = false;
                break;
            }
            
            yield return new WaitForSeconds(0.2f);     
        }
    }
    
    public void WinLevel() {
        if(isPlayingInfectLoop) {
            DuckIn(1, DUCK_VOLUME);
        }
    }    

    private void DuckIn(float time = 1, float volume = DUCK_VOLUME) {
        iTween.Stop(gameObject);                   
        iTween.AudioTo(gameObject, iTween.Hash("volume", volume, "easetype", iTween.EaseType.easeInQuad, "time", time));
    }
       
    private void DuckOut(float time = 1) {
        iTween.Stop(gameObject);                   
        iTween.AudioTo(gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", time));
    }
    
    public void FadeOut(float time = 1) {
        iTween.Stop(gameObject);                   
        iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
    }
    
    /// <summary>
    /// With the poller stopped, isPlayingInfectLoop keeps its value and the clip is only faded to
    /// zero, not stopped.
    /// </summary>
    public void FadeOutCivEnd(float time = 1) {
        StopAllCoroutines();
        disabled = true;
        iTween.Stop(gameObject);
        iTween.AudioTo(gameObject, iTween.Hash( "volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
    }
}
