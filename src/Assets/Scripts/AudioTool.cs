/*
 * Sets an AudioSource's volume every frame from how far playback has got, either fading linearly
 * to zero over the clip or ramping in and out at its edges. AddNew attaches the component, keeps
 * the source's volume as the peak and zeroes the source, so only Update raises the volume again.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

//Adds basic modifications to sounds.
public class AudioTool : MonoBehaviour
{
    public enum Feature
    {
        FadeOut,
        BeginningEndClickRemove
    }

    public Feature feature;

    public AudioSource audToModify;

    float intendedVolume;

    void Start()
    {
    }

    void Update()
    {
        switch (feature)
        {
            //Fades away audio to false 0 volume
            case Feature.FadeOut:

                if (audToModify != null && audToModify.isPlaying)
                {
                    // Linear fade by elapsed fraction: a 4 s clip at 1 s with a stored volume of
                    // 0.8 plays at 0.6.
                    audToModify.volume = intendedVolume * (1 - audToModify.time / audToModify.clip.length);
                }

                break;

            //Removes clicking on beginning ang ending of clips
            case Feature.BeginningEndClickRemove:

                // Dividing by 99% of the length makes progress reach 1 slightly before the end;
                // for a 10 s clip it reaches 1 at 9.9 s.
                float curNormProgress = Mathf.Clamp01(audToModify.time / (audToModify.clip.length * 0.99f));
                float curAddProgress = (float)(1f/64f);

                if (audToModify != null && audToModify.isPlaying)
                {
                    audToModify.volume = intendedVolume * Mathf.Min(Main.Remap(curNormProgress, 0, curAddProgress, 0, 1), Main.Remap(curNormProgress, 1 - curAddProgress, 1, 1, 0));
                }

                break;

            default:
                break;
        }
    }

    public static AudioTool AddNew(AudioSource aso, Feature feat)
    {
        AudioTool ato = null;

        if(aso != null && aso.clip != null)
        {
            ato = aso.gameObject.AddComponent<AudioTool>();
            ato.audToModify = aso;
            ato.feature = feat;
            ato.intendedVolume = aso.volume;
            aso.volume = 0;
        }

        return ato;
    }
}
