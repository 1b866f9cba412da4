// Stand-in for Unity Standard Assets' FirstPersonController: only the m_Jump flag that WorldManager sets. No movement.
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class FirstPersonController : MonoBehaviour
    {
        public bool m_Jump;
    }
}
