/*
 * Sets up a camera rig, two rotating animators and a culling grid that lists each animator in one
 * cell, then steps time and checks that only the animator whose cell falls under the camera's view
 * turns. Each object is configured while inactive, so its wake-up code sees the final settings
 * when it is activated.
 */
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 35: the culling grid counts the animators listed in the cells under the camera's view as
    // visible, ten times a second, and the others as hidden.
    public class CullingGridTests
    {
        [Fact]
        public void OnlyAnimatorsInCellsUnderTheViewRun()
        {
            TestWorld.Reset();
            Level.LevelScene.CameraRig();
            AnimateRotate near = GridAnimator(new Vector3(10f, 5f, 0f));
            AnimateRotate far = GridAnimator(new Vector3(100f, 100f, 0f));

            // A 4 x 4 grid of 60-unit cells over (-120, -120)..(120, 120), stored row by row.
            var go = new GameObject("culling grid");
            go.SetActive(false);
            var grid = go.AddComponent<CullingGridManager>();
            grid.bound = new Rect(-120f, -120f, 240f, 240f);
            grid.cellSizeInv = 1f / grid.cellSize;
            grid.gridResolutionX = 4;
            grid.gridResolutionY = 4;
            grid.cellsGrid = new CellData[16];
            for (int i = 0; i < grid.cellsGrid.Length; i++)
            {
                grid.cellsGrid[i] = new CellData();
            }
            // Cells are indexed as row * 4 + column, each cell 60 units wide from -120. The near
            // animator at (10, 5) maps to column (10 + 120) / 60 = 2.17, so column 2, and row
            // 2.08, so row 2, giving cell 10. The far animator at (100, 100) maps to column 3 and
            // row 3, giving cell 15.
            grid.cellsGrid[2 * 4 + 2].updateOnVisibles = new UpdateOnVisible[] { near };
            grid.cellsGrid[3 * 4 + 3].updateOnVisibles = new UpdateOnVisible[] { far };
            go.AddComponent<CullingGridManagerHierarchy>().cullingGridManagers = new[] { grid };
            go.SetActive(true);

            // The first half second lets the grid finish its updates at least once before the
            // rotations are sampled.
            EngineHost.StepSeconds(0.5f);
            float nearBefore = near.transform.eulerAngles.z;
            float farBefore = far.transform.eulerAngles.z;
            EngineHost.StepSeconds(0.3f);
            Assert.NotEqual(nearBefore, near.transform.eulerAngles.z, 3);
            Assert.Equal(farBefore, far.transform.eulerAngles.z, 3);
        }

        private static AnimateRotate GridAnimator(Vector3 at)
        {
            var go = new GameObject("animator");
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<SpriteRenderer>();
            var rotate = go.AddComponent<AnimateRotate>();
            // Marks the animator as run by the grid rather than by itself.
            rotate.isCullingGrid = true;
            rotate.z = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            rotate.amplitude = 90f;
            go.SetActive(true);
            return rotate;
        }
    }
}
