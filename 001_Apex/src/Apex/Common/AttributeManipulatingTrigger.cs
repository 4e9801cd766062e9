/*
 * Sets and clears bits in the AttributedComponent mask of colliders that enter or leave this
 * trigger. The applies bits are set and the removes bits are cleared. With Both, exiting swaps the
 * two masks, so leaving reverses what entering did.
 */
namespace Apex.Common {
    using UnityEngine;

    [AddComponentMenu("Apex/Triggers/Attribute Manipulating Trigger")]
    public class AttributeManipulatingTrigger : MonoBehaviour {

        public enum Trigger {
            OnEnter = 1 << 0,
            OnExit = 1 << 1,
            Both = OnEnter | OnExit
        }

        [AttributePropertyAttribute]
        [UnityEngine.SerializeField]
        private int _applies  = 0;
        
        [SerializeField]
        [AttributePropertyAttribute]
        private int _removes = 0;

        public Trigger updateOn = Trigger.Both;

        public AttributeMask applies { get { return (AttributeMask)_applies; } set { _applies = (int)value; } }
        public AttributeMask removes { get { return (AttributeMask)_removes; } set { _removes = (int)value; } }

        /// <summary>
        /// Sets apply bits before clearing remove bits, so a bit in both ends up cleared. For
        /// example, 0b0100 with apply 0b0011 and remove 0b0100 gives 0b0011. Colliders without the
        /// component are ignored.
        /// </summary>
        private static void Apply(Collider other, int apply, int remove) {
            var component = other.GetComponent<AttributedComponent>();

            if (component == null)
                return;

            component.attributes = (AttributeMask)((int)component.attributes | apply);
            component.attributes = (AttributeMask)((int)component.attributes & ~remove);
        }

        private void OnTriggerEnter(Collider other) {
            if(((int)updateOn & (int)Trigger.OnEnter) > 0) {
                Apply(other, _applies, _removes);
            }
        }

        private void OnTriggerExit(Collider other) {
            // OnExit alone acts like entering. Only Both reaches the else branch, which swaps the
            // masks.
            if (updateOn == Trigger.OnExit)
                Apply(other, _applies, _removes);
            else if(((int)updateOn & (int)Trigger.OnExit) > 0)
                Apply(other, _removes, _applies);
        }
    }
}
