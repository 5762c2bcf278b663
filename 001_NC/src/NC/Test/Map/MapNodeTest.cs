/*
 * Pairs a GameObject with a map Node and changes the sprite it displays.
 */
using NC.Map;
using UnityEngine;

namespace NC.Test.Map
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class MapNodeTest : MonoBehaviour
    {
        public Node node { get; private set; }

        public void AttachNode(Node n)
        {
            node = n;
        }

        public void SetSprite(Sprite s)
        {
            // RequireComponent keeps a SpriteRenderer on this GameObject for this lookup to find.
            GetComponent<SpriteRenderer>().sprite = s;
        }
    }
}
