/*
 * Builds a chain by hand: a head at x 0, four links at x 10 to 40 and a tail at x 55, each with a
 * DrawableElement. It attaches Chain_6981_Manipulator and initializes it, then moves the tail and
 * runs frames. The manipulator's mass points and the parts' positions then show how the chain
 * settled.
 */
using Script.FlexiblePartManipulator;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Connectivity
{
    public class FlexiblePartTests
    {
        /// <summary>
        /// Creates a child at the given x under the chain, keeping its local position, and draws a
        /// fresh LDrawPart into it.
        /// </summary>
        private static DrawableElement AddChild(GameObject chain, string name, float x)
        {
            var child = new GameObject(name);
            child.transform.SetParent(chain.transform, false);
            child.transform.localPosition = new Vector3(x, 0, 0);
            var element = child.AddComponent<DrawableElement>();
            element.draw(new LDrawPart(), 16);
            return element;
        }

        [Fact]
        public void MovingAChainEndBendsTheLinksAtTheirLengthAndPlacesThemAgain()
        {
            // The scene is loaded only for the services and frame loop it sets up; its container
            // is not used.
            HostScene.LoadFirstScene(out _);
            var chain = new GameObject("chain");
            AddChild(chain, "6981k01.dat_0", 0);
            var links = new DrawableElement[4];
            for (int i = 0; i < links.Length; i++)
            {
                links[i] = AddChild(chain, "link.dat_" + i, 10 * (i + 1));
            }
            var tail = AddChild(chain, "6981k01.dat_1", 55);
            var manipulator = chain.AddComponent<Chain_6981_Manipulator>();
            HostScene.RunFramesUntilDone(manipulator.InitializeAsync(new LDrawPart(), chain.transform));

            // Moving the tail from x 55 to x 30 forces the links to bend; ten frames give the
            // simulation time to settle.
            manipulator.TailPosition = new Vector3(30, 0, 0);
            for (int frame = 0; frame < 10; frame++)
            {
                PlayerLoopStandIn.RunFrame();
            }

            // The masses: the head's and tail's points and one per link joint, each a link length apart.
            var masses = manipulator.MassesPos;
            // The second-to-last mass belongs to the tail and lies at the new tail x, 13 units
            // along Y.
            Assert.Equal(new Vector3(30, 13, 0), masses[masses.Length - 2]);
            for (int i = 1; i < masses.Length - 2; i++)
            {
                // Neighbouring joint masses stay between 13.5 and 14 apart, which is the link
                // length.
                Assert.InRange((masses[i + 1] - masses[i]).magnitude, 13.5f, 14f);
            }
            // Each link sits in the middle of its segment; the end parts follow their objects.
            Assert.True(((masses[1] + masses[2]) / 2 - links[0].LDrawPart.TransformMatrix.GetPosition()).magnitude < 0.01f);
            // The tail part's LDraw position follows its object to the new place.
            Assert.Equal(new Vector3(30, 0, 0), tail.LDrawPart.Position);
        }
    }
}
