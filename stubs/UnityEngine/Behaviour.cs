// Stands in for UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        /// <summary>Enabled behaviours get Update and friends; switching sends OnEnable/OnDisable on an active object.</summary>
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    EngineLoop.EnabledChanged(this);
                }
            }
        }
    }
}
