/*
 * A HitTestBehaviour subtype that adds only an empty constructor.
 */
using LitJson;

namespace HOGFramework.model
{
    public class AlphaHitTestBehaviour : HitTestBehaviour
    {
        public AlphaHitTestBehaviour()
        {
        }
    }
}
