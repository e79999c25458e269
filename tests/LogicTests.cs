/*
 * xUnit tests of logic that check its panels, textures, saved files and PlayerPrefs after scripted
 * input. Each test gets its own persistentDataPath under the temp folder, so saved avatars and
 * PlayerPrefs start empty. Everyplay's flags, the Invoke queue and the Resources cache are static,
 * which is why test parallelism is turned off. Mark and MakeAvatar replay the marking steps that
 * most avatar tests need first.
 */
using System;
using System.Globalization;
using System.IO;
using CrazyMinnow.SALSA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's scene and drives it with the example's line handler.
public class LogicTests
{
    logic l;

    public LogicTests()
    {
        // A new Guid folder for each test, so files saved by one test are not seen by another.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "logic-tests", Guid.NewGuid().ToString());
        // Static Everyplay state outlives a test, so it is reset here; recordings is not reset, so
        // tests compare against its earlier value.
        Everyplay.recordingSupported = true;
        Everyplay.recording = false;
        l = Scene.Build();
    }

    void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Scene.Handle(l, line);
        }
    }

    /// <summary>
    /// Maps a pixel of the 512-wide marking image to a screen coordinate 1080 wide, then adds a
    /// fixed offset. Example: Screen(156, 10) is 156 * 2.109375 + 10 = 339.0625.
    /// </summary>
    static string Screen(float imagePixel, float offset)
    {
        return (imagePixel * 1080f / 512f + offset).ToString(CultureInfo.InvariantCulture);
    }

    // Drags the markers to these points of the 512x512 marking image and presses next three times.
    void Mark(float leftX, float rightX, float eyeY, float lipsX, float lipsY)
    {
        // Each move is followed by EyePlacement, stepping from left eye to right eye, then to
        // lips, then to gender.
        Run("move eyeOutline " + Screen(leftX, 10) + " " + Screen(eyeY, 840), "EyePlacement",
            "move eyeOutline_right " + Screen(rightX, -10) + " " + Screen(eyeY, 840), "EyePlacement",
            "move lipsOutline " + Screen(lipsX, 0) + " " + Screen(lipsY, 904), "EyePlacement");
    }

    void MakeAvatar()
    {
        Run("TesetTextrue");
        Mark(156, 356, 300, 256, 150);
        Run("maleAvatarChosen");
    }

    // Red grows with x and green with y: pixel (x, y) is (x / 511, y / 511).
    static Texture2D Gradient()
    {
        Texture2D face = new Texture2D(512, 512);
        Color[] pixels = new Color[512 * 512];
        for (int i = 0; i < pixels.Length; i++)
        {
            // Row 0 is the bottom, so green grows upward. Example: i = 513 is pixel (1, 1), with
            // colour (1/511, 1/511, 0, 1).
            pixels[i] = new Color(i % 512 / 511f, i / 512 / 511f, 0, 1);
        }
        face.SetPixels(pixels);
        return face;
    }

    static string AvatarFile(string name)
    {
        return Path.Combine(Application.persistentDataPath, "allAvatar", name);
    }

    static string[] VineNames()
    {
        return Resources.Load("Vine_Contents").ToString().Split('\n');
    }

    [Fact]
    public void Start_MakesTheFolderAndOneVineButtonPerLine()
    {
        // AvatarFile("") is the allAvatar folder itself.
        Assert.True(Directory.Exists(AvatarFile("")));
        Assert.Equal(VineNames().Length, l.bottomToolbarScroll.transform.childCount);
        // The first child of each button is the Text label from the template, so the second button
        // carries the second line.
        Assert.Equal(VineNames()[1], l.bottomToolbarScroll.transform.GetChild(1).GetChild(0).GetComponent<Text>().text);
        Assert.True(l.startRecBut.activeSelf);
    }

    [Fact]
    public void Start_WithRecordingUnsupported_HidesTheRecordButton()
    {
        Everyplay.recordingSupported = false;
        // Rebuilt because Start reads the recording flag only while the scene is built.
        l = Scene.Build();
        Assert.False(l.startRecBut.activeSelf);
        Run("startVideoRecording");
        Assert.False(Everyplay.IsRecording());
    }

    [Fact]
    public void TesetTextrue_Gives512MarkingImage_AndRotateImageTurnsItAQuarter()
    {
        Run("TesetTextrue");
        Texture2D image = (Texture2D)l.sourceImage.texture;
        Assert.Equal(512, image.width);
        Assert.Equal(512, image.height);
        Assert.True(l.eyeOutline.activeSelf);
        Color[] pixels = new Color[512 * 512];
        pixels[0] = new Color(1, 0, 0, 1);
        // A single red pixel in the bottom-left corner; all the others are zero.
        image.SetPixels(pixels);
        Run("rotateImage");
        // After the quarter turn, the red pixel must sit in the bottom-right corner and the
        // bottom-left must be empty.
        Assert.Equal(1f, image.GetPixels(511, 0, 1, 1)[0].r);
        Assert.Equal(0f, image.GetPixels(0, 0, 1, 1)[0].r);
    }

    [Fact]
    public void EyePlacement_StepsLeftEyeRightEyeLipsThenGender()
    {
        Run("TesetTextrue", "EyePlacement");
        Assert.Equal("Position Right Eye", l.instText.text);
        Assert.True(l.eyeOutline_right.activeSelf);
        Run("EyePlacement");
        Assert.Equal("Position Lips", l.instText.text);
        Assert.True(l.lipsOutline.activeSelf);
        Run("EyePlacement");
        Assert.Equal("Choose Gender", l.instText.text);
        Assert.False(l.lipsOutline.activeSelf);
        Assert.True(l.maleFemaleChoose.activeSelf);
    }

    // The face is cropped from the marking image scaled so the eyes are 200 and eyes to lips 150
    // pixels apart: crop is its square in scaled pixels.
    [Theory]
    [InlineData(156, 356, 300, 256, 150, 1, 37, 75, 437)]   // top clamped at the scaled height
    [InlineData(60, 260, 200, 160, 50, 1, 0, 0, 425)]       // left and bottom clamped at 0
    [InlineData(200, 300, 300, 250, 225, 2, 275, 375, 450)] // scaled to twice the size in place
    public void AvatarChosen_PutsThe16x16FaceFromTheMarksOnTheMaterial(float leftX, float rightX, float eyeY, float lipsX, float lipsY, float scale, int cropX, int cropY, int size)
    {
        l.originalImageTexture = Gradient();
        Run("Crop");
        Mark(leftX, rightX, eyeY, lipsX, lipsY);
        Run("femaleAvatarChosen");
        Texture2D face = (Texture2D)l.faceMaterial.mainTexture;
        Assert.Equal(16, face.width);
        Assert.Equal(16, face.height);
        foreach (int i in new[] { 0, 15 })
        {
            Color pixel = face.GetPixels(i, i, 1, 1)[0];
            // The expected value is the centre of face pixel i inside the crop, divided by scale
            // to give a source pixel, minus 0.5 for the pixel centre and divided by 511 as in
            // Gradient. First row, i = 0: (37 + 0.5 * 437 / 16) - 0.5 = 50.156, and / 511 gives
            // about 0.098.
            Assert.Equal(((cropX + (i + 0.5f) * size / 16) / scale - 0.5f) / 511, pixel.r, 0.004f);
            Assert.Equal(((cropY + (i + 0.5f) * size / 16) / scale - 0.5f) / 511, pixel.g, 0.004f);
        }
        Assert.True(l.masky.activeSelf);
        Assert.False(l.UICanvas.activeSelf);
    }

    [Fact]
    public void CharacterChosen_ShowsOnlyItWithBackgroundIdleThenResetAndBanner()
    {
        for (int n = 1; n <= 8; n++)
        {
            Run("CharactersPopUp", "Character_" + n + "_chosen");
            Assert.False(l.characterView.activeSelf);
            Assert.Same(Scene.Get(l, "Avatar_masky_" + n), l.masky);
            Assert.True(l.masky.activeSelf);
            for (int m = 1; m <= 8; m++)
            {
                // Only the chosen character stands at x = 0; the other seven are at -10.
                Assert.Equal(m == n ? 0 : -10, Scene.Get(l, "Avatar_masky_" + m).transform.position.x);
            }
            Assert.InRange(l.masky.GetComponent<Animator>().GetInteger("WhichAnim"), 1, 13);
        }
        // The background's red channel, in 0 to 255, must be one of these five values.
        Assert.Contains((int)Math.Round(l.backgroundMaterial.GetColor("_Color").r * 255), new[] { 36, 86, 145, 167, 89 });
        Assert.True(l.adController.GetComponent<AndroidAdMobBannerInterstitial>().bannerShown);
        // Waiting for every pending Invoke lets the delayed reset set WhichAnim back to 0.
        MonoBehaviour.RunInvokes(true);
        Assert.Equal(0, l.masky.GetComponent<Animator>().GetInteger("WhichAnim"));
    }

    [Fact]
    public void VineButton_PlaysTheClipOfItsOwnLineWithAnAnimation()
    {
        Run("showVinesPanel", "vine 2");
        // `vine 2` presses the second button, so the second line names the clip.
        Assert.Equal(VineNames()[1], l.masky2.GetComponent<Salsa3D>().audioClip.name);
        Assert.InRange(l.masky.GetComponent<Animator>().GetInteger("WhichAnim"), 1, 26);
        Assert.True(l.vineScrollView.activeSelf);
        Run("closeVinesPanel");
        Assert.False(l.vineScrollView.activeSelf);
    }

    [Fact]
    public void AudioRecording_ShowsThePanel_AndPlayMicAudioLipSyncsTheClip()
    {
        Run("audioRecording");
        Assert.True(l.recordingPanel.activeSelf);
        Run("audioRecordingEnd", "playMicAudio");
        Assert.False(l.recordingPanel.activeSelf);
        Assert.Same(l.micAudioFile, l.masky2.GetComponent<Salsa3D>().audioClip);
    }

    [Fact]
    public void StartVideoRecording_TogglesStartAndStop()
    {
        int recordings = Everyplay.recordings;
        Run("startVideoRecording");
        Assert.True(Everyplay.IsRecording());
        Assert.True(l.stopRecBut.activeSelf);
        Assert.False(l.startRecBut.activeSelf);
        Run("startVideoRecording");
        Assert.False(Everyplay.IsRecording());
        Assert.Equal(recordings + 1, Everyplay.recordings);
        Assert.True(l.VideoRecPanel.activeSelf);
        Assert.True(l.startRecBut.activeSelf);
        Assert.False(l.stopRecBut.activeSelf);
        // These steps run the remaining recording actions; by the end the panel is hidden and
        // stopVideoRecording has ended the recording.
        Run("shareVideoRecording", "editVideoRecording", "removeVideoRecPanel", "startVideoRecording", "stopVideoRecording");
        Assert.False(l.VideoRecPanel.activeSelf);
        Assert.False(Everyplay.IsRecording());
    }

    [Fact]
    public void SaveAvatar_WritesNumberedFilesAndCountsUp()
    {
        MakeAvatar();
        Run("showBottomMenuPanel", "saveAvatar", "saveAvatar");
        Assert.False(l.bottomMenuPanel.activeSelf);
        Assert.Equal(2, PlayerPrefs.GetInt("numSavedAvatars"));
        Texture2D face = new Texture2D(2, 2);
        // Save number 2 holds the 16 by 16 face and, under the Original name, the full 512-wide
        // marking image.
        face.LoadImage(File.ReadAllBytes(AvatarFile("SavedAvatar2.png")));
        Assert.Equal(16, face.width);
        face.LoadImage(File.ReadAllBytes(AvatarFile("SavedAvatarOriginal2.png")));
        Assert.Equal(512, face.width);
        Assert.True(File.Exists(AvatarFile("SavedAvatar1.png")));
    }

    [Fact]
    public void LoadAvatar_ListsTwoToARow_AndWithNoneSavedShowsNoPanel()
    {
        Run("loadAvatar");
        Assert.False(l.savedAvatarPanel.activeSelf);
        MakeAvatar();
        Run("saveAvatar", "saveAvatar", "saveAvatar", "loadAvatar");
        Assert.True(l.savedAvatarPanel.activeSelf);
        Transform list = l.savedAvatarPanelScroll.transform;
        Assert.Equal(3, list.childCount);
        // Two to a row: entries 0 and 1 share a y with 1 to the right, and entry 2 starts a lower
        // row under entry 0.
        Assert.Equal(list.GetChild(0).position.y, list.GetChild(1).position.y);
        Assert.True(list.GetChild(1).position.x > list.GetChild(0).position.x);
        Assert.Equal(list.GetChild(0).position.x, list.GetChild(2).position.x);
        Assert.True(list.GetChild(2).position.y < list.GetChild(0).position.y);
        Run("hideAvatarPanel");
        Assert.False(l.savedAvatarPanel.activeSelf);
        // Hiding the panel also empties the list.
        Assert.Equal(0, list.childCount);
    }

    [Fact]
    public void SavedAvatar_SurvivesANewScene()
    {
        MakeAvatar();
        Run("saveAvatar");
        // A new scene with the same persistentDataPath, so the PlayerPrefs file and the saved
        // images carry over.
        l = Scene.Build();
        Run("loadAvatar");
        Assert.Equal(1, l.savedAvatarPanelScroll.transform.childCount);
    }

    [Fact]
    public void OpenAvatar_PutsTheSavedFaceOnCharacter1()
    {
        l.originalImageTexture = Gradient();
        Run("Crop");
        Mark(156, 356, 300, 256, 150);
        Run("maleAvatarChosen", "saveAvatar");
        Color saved = ((Texture2D)l.faceMaterial.mainTexture).GetPixels(3, 5, 1, 1)[0];
        // Cleared so that only the open step can put a face back.
        l.faceMaterial.mainTexture = null;
        // Character 4 is chosen first, so the test proves that open switches back to character 1.
        Run("Character_4_chosen", "loadAvatar", "open 1");
        Texture2D face = (Texture2D)l.faceMaterial.mainTexture;
        // The face went through a PNG, which keeps 8 bits per channel, so the tolerance is a
        // little under 1/255.
        Assert.Equal(saved.r, face.GetPixels(3, 5, 1, 1)[0].r, 0.003f);
        Assert.Equal(saved.g, face.GetPixels(3, 5, 1, 1)[0].g, 0.003f);
        Assert.Same(l.Avatar_masky_1, l.masky);
        Assert.False(l.savedAvatarPanel.activeSelf);
        Assert.Equal(0, l.savedAvatarPanelScroll.transform.childCount);
    }

    [Fact]
    public void DeleteAvatar_RenumbersTheLaterOnes_AndOfTheLastRenamesNothing()
    {
        MakeAvatar();
        Run("saveAvatar", "saveAvatar", "saveAvatar");
        // Original 3 is replaced by a 3x3 image, so after deleting 2 the list's second entry shows
        // width 3, which proves that file 3 was renamed to 2.
        File.WriteAllBytes(AvatarFile("SavedAvatarOriginal3.png"), new Texture2D(3, 3).EncodeToPNG());
        Run("loadAvatar", "delete 2");
        Assert.Equal(2, PlayerPrefs.GetInt("numSavedAvatars"));
        Assert.False(File.Exists(AvatarFile("SavedAvatar3.png")));
        Assert.False(File.Exists(AvatarFile("SavedAvatarOriginal3.png")));
        Assert.True(File.Exists(AvatarFile("SavedAvatar2.png")));
        Transform list = l.savedAvatarPanelScroll.transform;
        Assert.Equal(2, list.childCount);
        Assert.Equal(3, list.GetChild(1).GetComponent<RawImage>().texture.width);

        // Deleting the last entry has nothing after it to rename; it only removes its files and
        // lowers the count.
        Run("delete 2");
        Assert.Equal(1, PlayerPrefs.GetInt("numSavedAvatars"));
        Assert.False(File.Exists(AvatarFile("SavedAvatarOriginal2.png")));
        Assert.True(File.Exists(AvatarFile("SavedAvatarOriginal1.png")));
        Assert.Equal(1, list.childCount);
    }

    [Fact]
    public void GoBackToMainMenu_ThenASecondAvatarInTheSameRun()
    {
        MakeAvatar();
        Texture2D first = (Texture2D)l.faceMaterial.mainTexture;
        Run("goBackToMainMenu");
        Assert.Equal("Position Left Eye", l.instText.text);
        Assert.True(l.UICanvas.activeSelf);
        Assert.False(l.bottomToolbar.activeSelf);
        MakeAvatar();
        Texture2D second = (Texture2D)l.faceMaterial.mainTexture;
        // The second avatar gets a new texture rather than reusing the first.
        Assert.NotSame(first, second);
        Assert.Equal(16, second.width);
    }
}
