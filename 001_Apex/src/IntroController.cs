/*
 * Plays a timed intro slideshow and then opens the main menu. Awake hides all six sprites. Start
 * launches the PlayIntro coroutine, which starts the intro sound, reveals and swaps the sprites on
 * a fixed schedule, and then calls Done. Done stores the "seen intro" flag before loading the
 * MainMenu scene.
 */
using UnityEngine;
using System.Collections;

public class IntroController : MonoBehaviour
{
	public SimpleSprite Image_1 = null;
	public SimpleSprite Image_2 = null;
	public SimpleSprite Image_3 = null;
	public SimpleSprite Image_4 = null;
	public SimpleSprite Image_5 = null;
	public SimpleSprite Image_6 = null;

	void Awake ()
	{
		Image_1.gameObject.SetActive(false);
		Image_2.gameObject.SetActive(false);
		Image_3.gameObject.SetActive(false);
		Image_4.gameObject.SetActive(false);
		Image_5.gameObject.SetActive(false);
		Image_6.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () 
	{
		StartCoroutine(PlayIntro());
	}

	IEnumerator PlayIntro()
	{
		SoundManager.PlaySFX("Intro_Sequence_Sfx_Stem");

		// The waits add up to 1.1+1.25+1+2.5+1+1+3 = 10.85 seconds of scaled time before Done
		// runs.
		yield return new WaitForSeconds(1.1f);

		Image_1.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.25f);

		Image_2.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);

		Image_3.gameObject.SetActive(true);
		yield return new WaitForSeconds(2.5f);

		// The first three frames are cleared so that the fourth replaces them instead of drawing
		// over them.
		Image_1.gameObject.SetActive(false);
		Image_2.gameObject.SetActive(false);
		Image_3.gameObject.SetActive(false);
		Image_4.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);

		Image_4.gameObject.SetActive(false);
		Image_5.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);

		// Image_5 is left active, so Image_6 is shown together with it.
		Image_6.gameObject.SetActive(true);
		yield return new WaitForSeconds(3f);

		Done();
	}

	void Done()
	{
		PlayerPrefs.SetInt("zombiensSeenIntro", 1);

		Application.LoadLevel("MainMenu");
	}
}
