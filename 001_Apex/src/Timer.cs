/*
 * Clocks measured from real time and scaled by their own time scale. The ui and game timers are
 * created lazily as components on one shared Timer GameObject, and each advances in its own
 * Update.
 */
using UnityEngine;

public class Timer : MonoBehaviour
{
	private static GameObject s_timerObj;
	private static Timer s_uiTimer;
	private static Timer s_gameTimer;
	

	protected float	m_deltaTime;
	protected float m_deltaTimeInv;
	protected float m_totalTime;
	protected float m_timeScale = 1.0f;

	private float m_lastSystemTime;
	private int m_pauseStackCount;

	public static Timer ui
	{
		get
		{
			return GetSingleton( ref s_uiTimer );
		}
	}

	public static Timer game
	{
		get
		{
			return GetSingleton( ref s_gameTimer );
		}
	}

	public float deltaTime
	{
		get
		{
			return m_deltaTime;
		}
	}

	public float deltaTimeInverse
	{
		get
		{
			return m_deltaTimeInv;
		}
	}

	public float time
	{
		get
		{
			return m_totalTime;
		}
	}

	public static Timer GetGameTimer()
	{
		// Returns the field without creating the timer, unlike game, so it is null until game has
		// been read.
		return s_gameTimer;
	}

	public void PushPaused()
	{
		// Pauses nest: only the first push stops time and only the matching last pop restores
		// scale 1, so two pushes need two pops.
		if ( m_pauseStackCount++ == 0 )
			SetTimeScale( 0.0f );
	}

	public void PopPaused()
	{
		if ( --m_pauseStackCount == 0 )
			SetTimeScale( 1.0f );
	}

	public bool IsPaused()
	{
		// Based on the delta from the last Update, so it turns true only after the next Update
		// following a push.
		return m_deltaTime < float.Epsilon;
	}
	
	public void Awake()
	{
		// The first Update measures from here, not from the start of the run.
		m_lastSystemTime = Time.realtimeSinceStartup;
	}

	public void Update()
	{
		var syncTime = Time.realtimeSinceStartup;
		var dt = ( syncTime - m_lastSystemTime ) * m_timeScale;
		m_deltaTime = dt;
		m_deltaTimeInv = dt < float.Epsilon ? 0.0f : 1.0f / dt;
		m_totalTime += dt;
		m_lastSystemTime = syncTime;
	}

	private void SetTimeScale( float value )
	{
		m_timeScale = value;
		
		// Only the game timer also drives Unity's global Time.timeScale, so pausing the ui timer
		// leaves game time running.
		if ( this == s_gameTimer )
		{
			Time.timeScale = m_timeScale;
		}
	}
	
	private static Timer GetSingleton( ref Timer timer )
	{
		if ( timer == null )
		{
			if ( s_timerObj == null )
			{
				s_timerObj = new GameObject( "Timer" );
			}

			timer = s_timerObj.AddComponent<Timer>();
		}
		
		return timer;
	}
}
