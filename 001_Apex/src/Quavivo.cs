/*
 * Sets up a test scene: it loads static data, hands the Hero and Zombien data to their managers,
 * places a player hero, a supporting hero and one Grunt zombien, and keeps respawning a dummy at
 * random spawn points. Pressing the A key makes the selected hero attack.
 */
using UnityEngine;
using ClientSDK.Renrevel;
using System.Collections;
using Object = UnityEngine.Object;

public class Quavivo : MonoBehaviour {
    public Transform ResourceEmitter;
    public bool SpawnDummies;
    public GameObject DummyPrefab;

    public Transform[] DummySpawnPoints;

    Transform _lastSpawnLoc;

    // Use this for initialization
    public void Start () {

        StaticData.Init(true);

        // Both Init calls run before TestSupport, which adds party members and spawns through
        // these managers.
        MonoSingleton<HeroManager>.Instance.Init(DataCache.Find<Hero>().ToArray());
        MonoSingleton<WaveManager>.Instance.Init(DataCache.Find<Zombien>().ToArray());

        TestSupport();
        StartCoroutine(SpawnDummiesCo());
	}

    void TestSupport()
    {
        HeroBase playerChar = MonoSingleton<HeroManager>.Instance.AddToParty(Constants.Heroes.PLAYER);
        playerChar.transform.position = new Vector3(-12.5f, 0f, -12.5f);

        MonoSingleton<InputHandler>.Instance.SelectHero(playerChar, false);
       
        HeroBase supportChar = MonoSingleton<HeroManager>.Instance.AddToParty(Constants.Heroes.ASHLEY);
        supportChar.transform.position = new Vector3(-12.5f, 0f, 50f);
        supportChar.GetComponent<Brain>().SupportEntity = playerChar;

        SpawnZombie("Grunt", new Vector3(-12.5f, 0f, 0f));
    }

	// Update is called once per frame
	public void Update () {
	    if(Input.GetKeyDown(KeyCode.A))
        {
            // Acts on whichever hero InputHandler has selected, which TestSupport sets to the
            // player.
            HeroBase heroChar = MonoSingleton<InputHandler>.Instance.SelectedHero;
            HeroAnimator heroAnimator = heroChar.GetComponent<HeroAnimator>();
            heroAnimator.Attack();
        }
	}

    void SpawnZombie(string name, Vector3 position)
    {
        ZombienBase zombien = MonoSingleton<WaveManager>.Instance.SpawnZombien(name);
        zombien.transform.position = position;
    }

    IEnumerator SpawnDummiesCo()
    {
        // Waits one second before the first spawn; while SpawnDummies is off, the loop checks
        // again every second.
        yield return new WaitForSeconds(1f);

        while (true)
        {
            if (!SpawnDummies)
            {
                yield return new WaitForSeconds(1f);
                continue;
            }

            Transform spawnPoint = null;
            // Picks a random index over the whole array, rejecting the last point used and
            // yielding one frame per try, so consecutive dummies appear at different points.
            while(spawnPoint == null)
            {
                spawnPoint = DummySpawnPoints[UnityEngine.Random.Range(0, DummySpawnPoints.Length)];
                if (spawnPoint == _lastSpawnLoc)
                    spawnPoint = null;
                yield return null;
            }

            _lastSpawnLoc = spawnPoint;
            ObjMgr.Instance.Instantiate(DummyPrefab, null, spawnPoint.position);

            // The next dummy waits until no Dummy object is left in the scene, checked once a
            // second.
            while (FindObjectOfType<Dummy>() != null)
            {
                yield return new WaitForSeconds(1f);
            }
        }
    }
}
