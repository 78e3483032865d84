/*
 * Keeps one music object alive across scene loads; any later copy destroys itself in Awake.
 * FadeOutMusic lowers the volume linearly to zero over the given seconds, then stops playback and
 * destroys the object. After that, Unity's null check on instance is true, so a PersistentMusic in
 * a later scene can take its place.
 */
using UnityEngine;
using System.Collections;

public class PersistentMusic : MonoBehaviour
{
    public static PersistentMusic instance;
    private AudioSource audioSource;

    void Awake()
    {
        if (instance == null) 
        { 
            instance = this; 
            audioSource = GetComponent<AudioSource>();
            DontDestroyOnLoad(gameObject); 
        }
        else 
        { 
            Destroy(gameObject); 
        }
    }

    public void FadeOutMusic(float duration)
    {
        // A copy destroyed in Awake, or an object without an AudioSource, has no source, so the
        // call does nothing.
        if (audioSource != null)
        {
            StartCoroutine(FadeOutRoutine(duration));
        }
    }

    private IEnumerator FadeOutRoutine(float duration)
    {
        float startVolume = audioSource.volume;
        float timer = 0;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, timer / duration);
            yield return null;
        }

        audioSource.Stop();
        Destroy(gameObject); // Окончательно удаляем объект после тишины
    }
}
