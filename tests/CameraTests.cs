/*
 * Drives the camera rig with host input commands and checks where it moves, turns and zooms. It
 * also checks that ResetPlayerPosition restores the start, and that after SaveLoadUI the same
 * inputs leave the rig still.
 */
using UnityEngine;
using Xunit;

public class CameraTests : HostTest
{
    private static Transform Rig => CameraManager.Instance.transform;

    [Fact]
    public void MoveAndTurnWhileHeldThenResetToTheStart()
    {
        Vector3 start = Rig.position;
        Do("MoveKeyboard 0 1", "wait 1", "MoveKeyboard 0 0");
        Vector3 moved = Rig.position;
        // One second of forward input must move the rig over 5 units along z with x nearly
        // unchanged; the wait after release checks that it stops.
        Assert.True(moved.z - start.z > 5 && Mathf.Abs(moved.x - start.x) < 0.01f, $"{start} to {moved}");
        Do("wait 1");
        Assert.Equal(moved, Rig.position);

        Do("RotateHorizontalKeyboard 1", "wait 0.5", "RotateHorizontalKeyboard 0");
        Assert.InRange(Rig.eulerAngles.y, 10, 170);
        Do("MoveKeyboard 0 1", "wait 0.5", "MoveKeyboard 0 0");
        // A yaw between 10 and 170 degrees points forward toward +x, so the same forward input now
        // raises x.
        Assert.True(Rig.position.x > moved.x + 1);

        Vector3 camera = Camera.main.transform.localPosition;
        Do("Zoom 1");
        Assert.True(Camera.main.transform.localPosition.magnitude < camera.magnitude);

        Do("ResetPlayerPosition");
        Assert.Equal(start, Rig.position);
        Assert.Equal(0, Mathf.RoundToInt(Rig.eulerAngles.y));
        Assert.Equal(camera, Camera.main.transform.localPosition);
    }

    [Fact]
    public void WithAMenuOpenTheCameraStays()
    {
        Vector3 start = Rig.position;
        Do("SaveLoadUI", "MoveKeyboard 0 1", "RotateHorizontalKeyboard 1", "Zoom 1", "wait 0.5");
        Assert.Equal(start, Rig.position);
        Assert.Equal(0, Mathf.RoundToInt(Rig.eulerAngles.y));
    }
}
