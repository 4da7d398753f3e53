using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: a ReferenceActivable (here the door opener EnableActivable) acts on each of its
    // references, one after the other with its delay, and goes through a Reference list into the
    // objects the list holds (staggered by the same delay), those added later included.
    public class ReferenceActivableTests
    {
        [Fact]
        public void OpenerWalksItsReferencesWithItsDelayAndThroughAReferenceList()
        {
            TestWorld.Reset();
            GameObject first = new GameObject("Door1");
            GameObject listed = new GameObject("Door2");
            GameObject addedLater = new GameObject("Door3");
            SimpleReference list = new GameObject("DoorList").AddComponent<SimpleReference>();
            list.AddReference(listed);

            GameObject openerGo = new GameObject("Opener");
            openerGo.SetActive(false);
            EnableActivable opener = openerGo.AddComponent<EnableActivable>();
            opener.references = new Object[] { first, list };
            opener.offsetDelay = 0.5f;
            openerGo.SetActive(true);                    // init: its doors start closed
            Assert.False(first.activeSelf);
            Assert.True(list.enabled);                   // the list is walked, not switched off

            list.AddReference(addedLater);               // a door joining the list later is closed too
            Assert.False(addedLater.activeSelf);
            listed.SetActive(false);

            opener.Activate();
            EngineHost.Step();
            Assert.True(first.activeSelf);
            Assert.False(listed.activeSelf);             // the list's turn comes after the delay
            EngineHost.StepSeconds(0.6f);
            Assert.True(listed.activeSelf);
            Assert.False(addedLater.activeSelf);         // the list's own items are staggered too
            EngineHost.StepSeconds(0.5f);
            Assert.True(addedLater.activeSelf);
        }

        [Fact]
        public void MoverMovesEveryObjectOfAReferenceList()
        {
            TestWorld.Reset();
            GameObject first = new GameObject("Platform1");
            GameObject second = new GameObject("Platform2");
            second.transform.position = new Vector3(0f, 2f, 0f);
            SimpleReference list = new GameObject("PlatformList").AddComponent<SimpleReference>();
            list.AddReference(first);
            list.AddReference(second);

            GameObject moverGo = new GameObject("Mover");
            moverGo.SetActive(false);
            MovingObjectActivable mover = moverGo.AddComponent<MovingObjectActivable>();
            mover.references = new Object[] { list };
            mover.destination = new GameObject("Destination").transform;
            mover.destination.position = new Vector3(5f, 0f, 0f);
            mover.instantMove = false;
            mover.shouldMoveFromCurrentPos = true;
            moverGo.SetActive(true);

            mover.Activate();
            EngineHost.StepSeconds(1f);
            Assert.Equal(new Vector3(5f, 0f, 0f), first.transform.position);
            Assert.Equal(new Vector3(5f, 0f, 0f), second.transform.position);
        }
    }
}
