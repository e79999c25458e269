/*
 * Builds avatar faces from a photo and animates them with Unity UI, Animator and SALSA. Crop
 * prepares the photo texture. EyePlacement then records the left eye, the right eye and the lips
 * in turn, and finishCreateAvatar cuts a square face texture from those marks and assigns it to
 * one of eight character rigs. Chosen characters lip-sync to audio clips named in a text resource,
 * or to a mic clip, and play a random animator state that resets after one second. Saved faces are
 * numbered PNG pairs under persistentDataPath/allAvatar, counted in PlayerPrefs and listed in a
 * two-column panel. Crop must run before the placement steps, because they read the screen mapping
 * it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using CrazyMinnow.SALSA; 
using Texture2DExtensions;


public class logic : MonoBehaviour

{
    private const string MY_INTERSTISIALS_AD_UNIT_ID = "YOUR_INTERSTITIAL_AD_UNIT_ID";

    /// <summary>
    /// SALSA component on masky2, fetched again before each playback so it follows the currently
    /// chosen character.
    /// </summary>
    private Salsa3D salsa; 
    /// <summary>
    /// Assigned only by Character_1_chosen and Character_2_chosen, with 0 and 1.
    /// </summary>
    private int character_current;
    /// <summary>
    /// World position of the active character, captured after it is moved into view; VineClick
    /// snaps the character back here before each clip.
    /// </summary>
    private Vector3 origMaskyPos;
    /// <summary>
    /// Animator of the active character; every Character_N_chosen method refetches it, so animation
    /// calls reach the rig that is shown.
    /// </summary>
    private Animator animator; 

    public RawImage sourceImage;
    public RawImage faceOutline;
    public GameObject eyeOutline;
    public GameObject eyeOutline_right;
    public GameObject lipsOutline;
    public GameObject faceObject;
    public GameObject cropButton;
    public GameObject maleFemaleChoose;
    public GameObject nextButton;
    public GameObject recordingPanel; 
    public GameObject startRecBut;
    public GameObject stopRecBut; 
    public GameObject masky;
    public GameObject masky2;
    public GameObject Avatar_masky_1; 
    public GameObject Avatar_masky2_1;
    public GameObject Avatar_masky_2;
    public GameObject Avatar_masky2_2;
    public GameObject Avatar_masky_3;
    public GameObject Avatar_masky2_3;
    public GameObject Avatar_masky_4;
    public GameObject Avatar_masky2_4;
    public GameObject Avatar_masky_5;
    public GameObject Avatar_masky2_5; 
    public GameObject Avatar_masky_6;
    public GameObject Avatar_masky2_6;
    public GameObject Avatar_masky_7;
    public GameObject Avatar_masky2_7;
    public GameObject Avatar_masky_8;
    public GameObject Avatar_masky2_8;
    public GameObject UICanvas;
    public GameObject bottomToolbar;
    public GameObject bottomToolbarScroll;
    public GameObject bottomToolbarButton;
    public GameObject vineScrollView;
    public GameObject bottomMenuPanel;
    public GameObject mainMenu;
    public GameObject savedAvatarPanel;
    public GameObject savedAvatarPanelScroll;
    public GameObject savedAvatarButton;
    public GameObject topToolBar;
    public GameObject VideoRecPanel; 
    public GameObject adController;
    public Vector3 leftEyeOriginalPos;
    public AudioClip micAudioFile;
    public GameObject characterView;
    public RawImage testRaw;
    public Material faceMaterial;
    public Material backgroundMaterial;
    public Text instText;
    public Text console;
    public AudioClip[] pickupMP3s;
    /// <summary>
    /// faceImage is set to the same object as originalImageTexture in Crop, and originalImage holds
    /// the uncropped source that saveAvatar writes as the Original PNG.
    /// </summary>
    private Texture2D faceImage;
    private Texture2D originalImage;
   
    public Texture2D originalImageTexture;
  

    int i;
    int j;
    int k; 
    /// <summary>
    /// Screen-to-image mapping set by Crop: x_0/y_0 is the lower-left corner of the displayed
    /// square and scaled_width/scaled_height its size in pixels; EyePlacement divides by the
    /// latter.
    /// </summary>
    float x_0;
    float y_0;
    float width_0;
    float height_0;

    /// <summary>
    /// Face landmarks in image pixel coordinates, written by EyePlacement and consumed by
    /// finishCreateAvatar.
    /// </summary>
    Vector2 leftEye;
    Vector2 rightEye;
    Vector2 lips;

    float scaled_width;
    float scaled_height;



    //VINE BUTTON
    int countVines;
    /// <summary>
    /// Start replaces this array with the split result, so its length becomes the line count of the
    /// text resource.
    /// </summary>
    string[] allVines = new string[1000];
    /// <summary>
    /// Fixed at 1000 slots and indexed by line number, so a resource with more than 1000 lines
    /// throws in Start.
    /// </summary>
    private Button[] vineButtons = new Button[1000];

    //SAVED AVATAR BUTTON
    GameObject[] savedAvatarButtons = new GameObject[100];
    /// <summary>
    /// Holds the avatar count read by loadAvatar, so destroyOldAvatars knows how many button slots
    /// to clear.
    /// </summary>
    int num_avatars_to_destroy;



    /// <summary>
    /// Sets up storage, recording UI, the clip buttons and the starting character pose; the
    /// allAvatar directory must exist before saveAvatar writes into it.
    /// </summary>
    void Start()
    {
        
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath + "/allAvatar");
        if (!dir.Exists)
        {
            Debug.Log("Creating subdirectory");
            dir.Create();
        }
        
        // The start-recording button is hidden when the device cannot record, so
        // startVideoRecording is never offered there.
        bool isRecordingSupported = Everyplay.IsRecordingSupported(); 
        if(!isRecordingSupported)
        {
            startRecBut.SetActive(false); 
        }
        console.text += "\n " +isRecordingSupported;

        TextAsset txt = (TextAsset)Resources.Load("Vine_Contents", typeof(TextAsset));
        string content = txt.ToString();
        // Each line is used both as a button label and as a resource path, so " //" is stripped
        // first; a '\r' before a '\n' would stay in the entry.
        string removeComments = content.Replace(" //", string.Empty);
		// A trailing newline in the resource yields an empty last entry, which still gets a
		// button.
		allVines = removeComments.Split('\n'); 
        countVines = allVines.Length;

        float start_x = 71;
        float start_y = 71;
        float addto_x = 200f;
        // Buttons run in one horizontal row, 200 units apart from x = 71; for example, entry 3
        // lands at 71 + 200 * 3 = 671.
        for (i = 0; i < countVines; ++i)
        {
            GameObject btn = (GameObject)Instantiate(bottomToolbarButton);
            GameObject theTextGO = btn.transform.GetChild(0).gameObject;
            Text btnText = theTextGO.GetComponent<Text>();
            btnText.text = allVines[i];
            // Setting transform.parent keeps the world scale, so the next line resets localScale
            // to 1 under the scroll content.
            btn.transform.parent = bottomToolbarScroll.transform;
            btn.transform.localScale = new Vector3(1,1,1); 
            btn.transform.localPosition = new Vector3(start_x + addto_x * i, start_y, 0);
			// The lambda captures this per-iteration local; capturing the field i directly would
			// make every button read its final value.
			string whichVineString = i.ToString ();
			vineButtons[i] = btn.GetComponent<Button> ();
			vineButtons[i].onClick.AddListener (() => VineClick(whichVineString));
        }

        animator = masky.GetComponent<Animator>(); 
        // Must be read after the animator fetch and before any VineClick, which restores the
        // character to this spot.
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        
        
        //set savedAvatarPanel to empty
        float temp_x = savedAvatarPanelScroll.GetComponent<RectTransform>().position.x;
        // Resets the saved-avatar scroll content to y = 0 while keeping its current x.
        savedAvatarPanelScroll.GetComponent<RectTransform>().position = new Vector2(temp_x, 0);

        // Remembered so Crop can put the left-eye marker back here at the start of each placement
        // pass.
        leftEyeOriginalPos = eyeOutline.transform.position;

    }


    /// <summary>
    /// Toggles recording: while a recording runs, it stops it and opens the panel for the result,
    /// otherwise it starts one; the start and stop buttons are swapped to match.
    /// </summary>
    public void startVideoRecording()
    {
        if (Everyplay.IsRecordingSupported())
        {
            if (Everyplay.IsRecording())
            {
                Everyplay.StopRecording();
                VideoRecPanel.SetActive(true); 
            
                startRecBut.SetActive(true);
                stopRecBut.SetActive(false); 
            }
            else 
            {
                Everyplay.StartRecording();
            
                startRecBut.SetActive(false);
                stopRecBut.SetActive(true); 
            }
        }
    }

    public void rotateImage() 
    {
        Texture2D sourceTexture = sourceImage.texture as Texture2D;
        // Rotation goes through the Rotate extension on Texture2D, and the texture is then
        // reassigned to the image.
        sourceTexture.Rotate(90.0f);
        sourceImage.texture = sourceTexture;
    }


    /// <summary>
    /// Closes the panel that startVideoRecording opens when a recording stops.
    /// </summary>
    public void removeVideoRecPanel() 
    {
        VideoRecPanel.SetActive(false);  
    }

    public void shareVideoRecording()
    {
        Everyplay.ShowSharingModal(); 
    }
    public void editVideoRecording() 
    {
        Everyplay.PlayLastRecording();
    }

    /// <summary>
    /// Stops through the Everyplay API without swapping the start and stop buttons that
    /// startVideoRecording manages.
    /// </summary>
    public void stopVideoRecording() 
    {
        Everyplay.StopRecording();
    
    }






    public void audioRecording()
    {
        recordingPanel.SetActive(true); 
        
    }

    public void audioRecordingEnd()
    {

        recordingPanel.SetActive(false); 
    }

	/// <summary>
	/// Lip-syncs the active character's SALSA component to micAudioFile.
	/// </summary>
	public void playMicAudio()
	{
        salsa = masky2.GetComponent<Salsa3D>();
        salsa.SetAudioClip(micAudioFile);
        salsa.Play();
    }



    /// <summary>
    /// value is the clip index as text, as bound in Start; it selects the resource
    /// VINES/&lt;line&gt; and plays it through SALSA with a random animation.
    /// </summary>
    public void VineClick(string value) 
	{
        //free the character position for animation 
        masky.transform.position = new Vector3(origMaskyPos.x, origMaskyPos.y, origMaskyPos.z);
        // Turns the character 180 degrees about Y each time a clip starts.
        masky.transform.localEulerAngles = new Vector3(0f, 180f, 0f); 
        

        // Unity's int Random.Range excludes the upper bound, so states 1 through 26 are chosen; 0
        // is the rest value that ResetAnim sets back.
        int randAnimChosen = UnityEngine.Random.Range(1, 27);
        animator.SetInteger("WhichAnim", randAnimChosen);
       
        salsa = masky2.GetComponent<Salsa3D>();
		
        string valToConvert = "VINES/"+allVines[Int32.Parse(value)];
   
        AudioClip vineClip = Resources.Load(valToConvert) as AudioClip;
        salsa.SetAudioClip(vineClip);

        salsa.Play();

        // Clears WhichAnim after one second so the animator state is set once and not held.
        Invoke("ResetAnim", 1);
    }

    /// <summary>
    /// Invoked by name through Invoke from VineClick and assignRandomIdle, so renaming it breaks
    /// those calls.
    /// </summary>
    public void ResetAnim()
    {
        animator.SetInteger("WhichAnim", 0);
    }



    void Update()
	{
	}

    

    public void CharactersPopUp()
    {
        characterView.SetActive(true);
    }

    /// <summary>
    /// Moves all eight rigs to x = -10 keeping y and z, so the chosen method can bring one back to
    /// x = 0, then recolours the background.
    /// </summary>
    void setAllCharactersOff()
    {
        Avatar_masky_1.transform.position = new Vector3(-10, Avatar_masky_1.transform.position.y, Avatar_masky_1.transform.position.z);
        Avatar_masky_2.transform.position = new Vector3(-10, Avatar_masky_2.transform.position.y, Avatar_masky_2.transform.position.z);
        Avatar_masky_3.transform.position = new Vector3(-10, Avatar_masky_3.transform.position.y, Avatar_masky_3.transform.position.z);
        Avatar_masky_4.transform.position = new Vector3(-10, Avatar_masky_4.transform.position.y, Avatar_masky_4.transform.position.z);
        Avatar_masky_5.transform.position = new Vector3(-10, Avatar_masky_5.transform.position.y, Avatar_masky_5.transform.position.z);
        Avatar_masky_6.transform.position = new Vector3(-10, Avatar_masky_6.transform.position.y, Avatar_masky_6.transform.position.z);
        Avatar_masky_7.transform.position = new Vector3(-10, Avatar_masky_7.transform.position.y, Avatar_masky_7.transform.position.z);
        Avatar_masky_8.transform.position = new Vector3(-10, Avatar_masky_8.transform.position.y, Avatar_masky_8.transform.position.z);

        //random values r/g/b/ 
        int randomback = UnityEngine.Random.Range(0, 8);
        float temp_r = 36/255f;
        float temp_g = 100 / 255f;
        float temp_b = 167 / 255f;

        if (randomback == 0)
        {
            temp_r = 36 / 255f;
            temp_g = 100 / 255f;
            temp_b = 167 / 255f;
        }

        if (randomback == 1)
        {
            temp_r = 86 / 255f;
            temp_g = 36 / 255f;
            temp_b = 167 / 255f;
        }

        if (randomback == 2)
        {
            temp_r = 145 / 255f;
            temp_g = 36 / 255f;
            temp_b = 167 / 255f;
        }

        if (randomback == 3)
        {
            temp_r = 167 / 255f;
            temp_g = 36 / 255f;
            temp_b = 80 / 255f;
        }

        if (randomback == 4)
        {
            temp_r = 36 / 255f;
            temp_g = 167 / 255f;
            temp_b = 140 / 255f;
        }

        if (randomback == 5)
        {
            temp_r = 89 / 255f;
            temp_g = 167 / 255f;
            temp_b = 36 / 255f;
        }

        if (randomback == 6)
        {
            temp_r = 167 / 255f;
            temp_g = 109 / 255f;
            temp_b = 36 / 255f;
        }
        if (randomback == 7)
        {
            temp_r = 167 / 255f;
            temp_g = 36 / 255f;
            temp_b = 36 / 255f;
        }

        //change background
        Color32 newColour = new Color(temp_r, temp_g, temp_b, 1);
        backgroundMaterial.SetColor("_Color", newColour);
    }


    /// <summary>
    /// Plays a random state from 1 to 13, resets it after one second and shows the ad banner; every
    /// Character_N_chosen method ends here.
    /// </summary>
    public void assignRandomIdle() 
    {
        int randAnimChosen = UnityEngine.Random.Range(1, 14);
        animator.SetInteger("WhichAnim", randAnimChosen);
        Invoke("ResetAnim", 1);

        //SHOW ADS ON NEW AVATAR CREATION
        AndroidAdMobBannerInterstitial adScript = (AndroidAdMobBannerInterstitial)(adController.GetComponent(typeof(AndroidAdMobBannerInterstitial)));
        adScript.ShowBanner();
    }


    /// <summary>
    /// Each Character_N_chosen method follows this order: hide all rigs, move one to x = 0, point
    /// masky/masky2 at it, then refetch the animator and position so later calls reach the new rig.
    /// </summary>
    public void Character_1_chosen()
    {
        character_current = 0;
        setAllCharactersOff();
        Avatar_masky_1.transform.position = new Vector3(0, Avatar_masky_1.transform.position.y, Avatar_masky_1.transform.position.z);
        masky = Avatar_masky_1;
        masky2 = Avatar_masky2_1;
        Avatar_masky_1.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        // Captured after the move, so VineClick restores x = 0 and not the off-screen x = -10.
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }

    public void Character_2_chosen()
    {
        character_current = 1;
        setAllCharactersOff();
        Avatar_masky_2.transform.position = new Vector3(0, Avatar_masky_2.transform.position.y, Avatar_masky_2.transform.position.z);
        masky = Avatar_masky_2;
        masky2 = Avatar_masky2_2;
        Avatar_masky_2.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }

    public void Character_3_chosen()
    {
        setAllCharactersOff();
        Avatar_masky_3.transform.position = new Vector3(0, Avatar_masky_3.transform.position.y, Avatar_masky_3.transform.position.z);
        masky = Avatar_masky_3;
        masky2 = Avatar_masky2_3;
        Avatar_masky_3.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }

    public void Character_4_chosen()
    {
        setAllCharactersOff();
        Avatar_masky_4.transform.position = new Vector3(0, Avatar_masky_4.transform.position.y, Avatar_masky_4.transform.position.z);
        masky = Avatar_masky_4;
        masky2 = Avatar_masky2_4;
        Avatar_masky_4.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }

    public void Character_5_chosen()
    {
        setAllCharactersOff();
        Avatar_masky_5.transform.position = new Vector3(0, Avatar_masky_5.transform.position.y, Avatar_masky_5.transform.position.z);
        masky = Avatar_masky_5;
        masky2 = Avatar_masky2_5;
        Avatar_masky_5.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }

    public void Character_6_chosen()
    {
        setAllCharactersOff();
        Avatar_masky_6.transform.position = new Vector3(0, Avatar_masky_6.transform.position.y, Avatar_masky_6.transform.position.z);
        masky = Avatar_masky_6;
        masky2 = Avatar_masky2_6;
        Avatar_masky_6.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }
    public void Character_7_chosen()
    {
        setAllCharactersOff();
        Avatar_masky_7.transform.position = new Vector3(0, Avatar_masky_7.transform.position.y, Avatar_masky_7.transform.position.z);
        masky = Avatar_masky_7;
        masky2 = Avatar_masky2_7;
        Avatar_masky_7.SetActive(true);
        characterView.SetActive(false);
        
        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }
    public void Character_8_chosen()
    {
        setAllCharactersOff();
        Avatar_masky_8.transform.position = new Vector3(0, Avatar_masky_8.transform.position.y, Avatar_masky_8.transform.position.z);
        masky = Avatar_masky_8;
        masky2 = Avatar_masky2_8;
        Avatar_masky_8.SetActive(true);
        characterView.SetActive(false);

        animator = masky.GetComponent<Animator>();
        origMaskyPos = new Vector3(masky.transform.position.x, masky.transform.position.y, masky.transform.position.z);
        assignRandomIdle();
    }






    /// <summary>
    /// Prepares the loaded photo for landmark placement and maps its display area to screen space
    /// for EyePlacement.
    /// </summary>
    public void Crop()
    {
        
        // Copies the reference only, so faceImage and originalImageTexture are one texture and the
        // Scale call below affects both.
        faceImage = originalImageTexture;
         scaled_width = Screen.width;
         // The displayed image is treated as a square as wide as the screen whose top meets the
         // top of the screen; on a 1080x1920 screen, y_0 = 1920 - 1080 = 840.
         scaled_height = scaled_width;

        x_0 = 0;
        y_0 = Screen.height - scaled_height;

       // Scale is an extension from Texture2DExtensions; the width and height logged afterwards
       // are what the crop rectangle below uses.
       originalImageTexture.Scale(640, 640);
       
        console.text += "\n RAW " + originalImageTexture.width + " "+ originalImageTexture.height;

        float x = 0;
        float y = 0;

        width_0 = originalImageTexture.width;
        height_0 = originalImageTexture.height;
        Debug.Log(x + " " + y + " " + width_0 + " " + height_0);
        console.text += "\n CROP " + width_0 + " " + height_0;

        Rect cropRectangle = new Rect(x, y, width_0, height_0);
        int startX = Mathf.FloorToInt(cropRectangle.x);
        int startY = Mathf.FloorToInt(cropRectangle.y);
        int W = Mathf.FloorToInt(cropRectangle.width);
        int H = Mathf.FloorToInt(cropRectangle.height);
        // The rectangle starts at 0,0 with originalImageTexture's full size, so that whole image is
        // copied.
        Color[] pixels = faceImage.GetPixels(startX, startY, W, H);
        // New Texture2D pixels only appear after Apply, which must follow SetPixels.
        Texture2D targetImage = new Texture2D(W, H);

        targetImage.SetPixels(pixels);
        targetImage.Apply();
        targetImage.Scale(512, 512);
        console.text += "\n FIN " + targetImage.width + " " + targetImage.height;
        sourceImage.texture = targetImage;
        testRaw.texture = targetImage;
        // originalImage now holds this copy, which saveAvatar later writes as the Original PNG.
        originalImage = targetImage;
        // Shows only the left-eye marker at its start position, which is the state EyePlacement's
        // first step expects.
        eyeOutline.transform.position = leftEyeOriginalPos;
        eyeOutline.SetActive(true);
        nextButton.SetActive(true);
        cropButton.SetActive(false);
    }

    //Vine Panel Functions
    public void closeVinesPanel()
    {
        vineScrollView.SetActive(false);
    }

    public void showVinesPanel()
    {
        vineScrollView.SetActive(true);
    }

    public void showBottomMenuPanel()
    {
        bottomMenuPanel.SetActive(true);
    }

    public void hideBottomMenuPanel()
    {
        bottomMenuPanel.SetActive(false);
    }

    /// <summary>
    /// Hiding the panel also destroys its buttons so the next loadAvatar starts from empty slots.
    /// </summary>
    public void hideAvatarPanel()
    {
        savedAvatarPanel.SetActive(false);
        destroyOldAvatars();
    }


    /// <summary>
    /// Destroys the first num_avatars_to_destroy buttons and their textures, then resets the scroll
    /// position.
    /// </summary>
    public void destroyOldAvatars()
    {
        if (num_avatars_to_destroy > 0)
        {
            int i;
            for (i = 0; i < num_avatars_to_destroy; i++)
            {
                if (savedAvatarButtons[i] != null)
                {
                    // The texture was made at runtime in loadAvatar and is not freed with the
                    // GameObject, so it is destroyed separately first.
                    Destroy(savedAvatarButtons[i].GetComponent<RawImage>().texture);
                    Destroy(savedAvatarButtons[i]);
                }

            }
        }

        //set everything to 0 
        float temp_x = savedAvatarPanelScroll.GetComponent<RectTransform>().position.x;
        savedAvatarPanelScroll.GetComponent<RectTransform>().position = new Vector2(temp_x, 0);
    }

    public void loadAvatar()
    {
        // The saved count doubles as the slot count for destroyOldAvatars; at 0 nothing is built
        // and the panel stays hidden.
        num_avatars_to_destroy = PlayerPrefs.GetInt("numSavedAvatars");
        if (num_avatars_to_destroy > 0)
        {
            //number_saved_avatar is the AMOUNT OF AVATARS WE HAVE 

            int i;
            float temp_x = 10;
            float temp_y = -100;
            // Screen.width / 2 is integer division, so on a 1080-wide screen each cell step is 540
            // - 5 = 535 in both directions.
            float addToY = Screen.width / 2 - 5;
            float addToX = Screen.width / 2 - 5;

            // Files are numbered from 1 and stored at index i - 1; with 100 slots, a count above
            // 100 throws at the assignment.
            for (i = 1; i < num_avatars_to_destroy + 1 ; i++)
            {
                // Two columns: i = 1 gives row 0 column 0, i = 2 gives row 0 column 1, and i = 3
                // gives row 1 column 0.
                int row = (i - 1) / 2;
                int column = 0;
                if (i % 2 == 0)
                {
                    column = 1; 
                }
                 //change img 
                    string result = "SavedAvatarOriginal" + i +".png";
                        // Only the Original PNG is read for the thumbnail; a missing file throws
                        // here and stops the loop.
                        byte[] avatar_bytes = File.ReadAllBytes(Application.persistentDataPath + "/allAvatar/" + result);
                        Texture2D current_avatar = new Texture2D(2, 2);
                        current_avatar.LoadImage(avatar_bytes);
                        savedAvatarButtons[i-1] = (GameObject)Instantiate(savedAvatarButton);
                        RawImage avatarImage = savedAvatarButtons[i-1].GetComponent<RawImage>();
                        avatarImage.texture = current_avatar;
                        savedAvatarButtons[i - 1].transform.parent = savedAvatarPanelScroll.transform;
                        savedAvatarButtons[i - 1].transform.localScale = new Vector3(1, 1, 1);
                        // Rows go downward from y = -100 by addToY, and columns go right from x =
                        // 10 by addToX.
                        savedAvatarButtons[i - 1].GetComponent<RectTransform>().position = new Vector3(temp_x + addToX * column, temp_y - addToY * row, 0);

                        // The prefab must have the select button as child 0 and the delete button
                        // as child 1.
                        GameObject avatarBtnObject = savedAvatarButtons[i - 1].transform.GetChild(0).gameObject;
                        GameObject avatarBtnDelObject = savedAvatarButtons[i - 1].transform.GetChild(1).gameObject;
                        // A per-iteration string is captured so each listener keeps its own avatar
                        // number; the shared local i would end one past the count.
                        string whichButString = i.ToString();
                        Button tempBtn = avatarBtnObject.GetComponent<Button>();
                        tempBtn.onClick.AddListener(() => avatarClick(whichButString));
                        Button tempBtnDel = avatarBtnDelObject.GetComponent<Button>();
                        tempBtnDel.onClick.AddListener(() => deleteAvatarClick(whichButString));



            }

            savedAvatarPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Deletes avatar value's PNG pair, renumbers the later pairs down by one, lowers the count and
    /// rebuilds the panel.
    /// </summary>
    public void deleteAvatarClick(string value)
    {
        int selectedAvatarNumber = Int32.Parse(value);
        int num_avatars = PlayerPrefs.GetInt("numSavedAvatars");

        //DESTROY THE SELECTED VALUE FROM THE PNGS 
        string result = "SavedAvatar" + value + ".png";
        string result2 = "SavedAvatarOriginal" + value + ".png";
        string fullPath = Application.persistentDataPath + "/allAvatar/" +result;
        string fullPath2 = Application.persistentDataPath + "/allAvatar/" + result2;
        File.Delete(fullPath);
        File.Delete(fullPath2);

        //rename the rest of the avatars (if there are any)
        int i;
        // Renaming runs upward from the gap, so each destination is free when moved into; for
        // example, deleting 2 of 4 moves 3 to 2 and then 4 to 3.
        if(num_avatars > selectedAvatarNumber)
        {
            for(i = selectedAvatarNumber+1; i <= num_avatars; i++)
            {
                string pth1 = Application.persistentDataPath + "/allAvatar/SavedAvatar" + (i).ToString() + ".png";
                string pth2 = Application.persistentDataPath + "/allAvatar/SavedAvatar" + (i-1).ToString() + ".png";
                string pth3 = Application.persistentDataPath + "/allAvatar/SavedAvatarOriginal" + (i).ToString() + ".png";
                string pth4 = Application.persistentDataPath + "/allAvatar/SavedAvatarOriginal" + (i-1).ToString() + ".png";
                File.Move(pth1, pth2);
                File.Move(pth3, pth4);
            }
        }

        PlayerPrefs.SetInt("numSavedAvatars", num_avatars-1);
        // The old buttons still carry the former numbers, so they are destroyed before loadAvatar
        // binds new ones.
        destroyOldAvatars();
        loadAvatar();
    }


    /// <summary>
    /// Restores a saved avatar: the SavedAvatar PNG becomes the face texture, and the Original PNG
    /// becomes originalImage so a later saveAvatar writes both again.
    /// </summary>
    public void avatarClick(string value)
    {
        //GET THE SELECTED IMAGE FILE 
        string result = "SavedAvatar" + value + ".png";
        byte[] avatar_bytes = File.ReadAllBytes(Application.persistentDataPath + "/allAvatar/" + result);
        Texture2D current_avatar = new Texture2D(2, 2);
        current_avatar.LoadImage(avatar_bytes);
        // Point filtering matches the filter finishCreateAvatar sets on new face textures.
        current_avatar.filterMode = FilterMode.Point;

        string result2 = "SavedAvatarOriginal" + value + ".png";
        byte[] avatar_bytes2 = File.ReadAllBytes(Application.persistentDataPath + "/allAvatar/" + result2);
        Texture2D current_avatar2 = new Texture2D(2, 2);
        current_avatar2.LoadImage(avatar_bytes2);

        originalImage = current_avatar2;

        faceMaterial.mainTexture = current_avatar; //LOAD IN TEXTURE2D VERSION
        masky.SetActive(true);
        //CHANGE UI 
        bottomToolbar.SetActive(true);
        topToolBar.SetActive(true);
        UICanvas.SetActive(false);
        savedAvatarPanel.SetActive(false);

        // Always restores onto the first character; this also resets its pose and shows the
        // banner.
        Character_1_chosen();
        // Runs after the panel is hidden so the loaded thumbnails and textures are released.
        destroyOldAvatars();
    }

    



    /// <summary>
    /// Appends a pair at index count + 1, then stores the new count, keeping files numbered 1 to n
    /// with no gaps for loadAvatar and deleteAvatarClick.
    /// </summary>
    public void saveAvatar()
    {
        int num_avatars = PlayerPrefs.GetInt("numSavedAvatars");
        num_avatars++;

        //get 1 and save it in a png format named in order (1, 2, 3, ... n))
        Texture2D faceTexture = faceMaterial.mainTexture as Texture2D;
        // EncodeToPNG needs the face texture to be a readable Texture2D; the one from
        // finishCreateAvatar or avatarClick is created in script.
        var bytes = faceTexture.EncodeToPNG();
        var result = "SavedAvatar" + num_avatars + ".png";
        File.WriteAllBytes(Application.persistentDataPath + "/allAvatar/" +result, bytes);

        //get 1 and save it in a png format named in order (1, 2, 3, ... n))
        var bytes2 = originalImage.EncodeToPNG();
        var result2 = "SavedAvatarOriginal" + num_avatars + ".png";
        File.WriteAllBytes(Application.persistentDataPath + "/allAvatar/" + result2, bytes2);

        PlayerPrefs.SetInt("numSavedAvatars", num_avatars);
        bottomMenuPanel.SetActive(false);

    }



    /// <summary>
    /// Puts the outline markers back in the first placement state (left eye shown, right eye and
    /// lips hidden) so EyePlacement starts over.
    /// </summary>
    public void goBackToMainMenu()
    {
        setAllCharactersOff();

        bottomToolbar.SetActive(false); 
        topToolBar.SetActive(false); 
        bottomMenuPanel.SetActive(false);

        eyeOutline_right.SetActive(false);
        lipsOutline.SetActive(false); 
        eyeOutline.SetActive(true);

        instText.text = "Position Left Eye";
        UICanvas.SetActive(true); 
        mainMenu.SetActive(true);

    }

    
    /// <summary>
    /// Loads the resource iFace as the photo and runs Crop on it.
    /// </summary>
    public void TesetTextrue()
    {
        originalImageTexture = (Texture2D)Resources.Load("iFace");
        this.Crop(); 

    }

    /// <summary>
    /// Both gender handlers run the same steps: select character 1, then build the face.
    /// </summary>
    public void maleAvatarChosen()
    {
        Character_1_chosen();
        this.finishCreateAvatar();
    }

    public void femaleAvatarChosen()
    {
        Character_1_chosen();
        this.finishCreateAvatar(); 
    }

    /// <summary>
    /// Cuts a square face region from sourceImage around the marked landmarks and makes it the face
    /// material texture.
    /// </summary>
    public void finishCreateAvatar()
    {
        // Worked case: with leftEye (100, 300), rightEye (200, 300) and lips (150, 200),
        // eye_distance = 100 and eye_to_lips = 100, so scale1 = 2 and scale2 = 1.5.
        float eye_distance = (rightEye.x - leftEye.x);
        float eye_to_lips = (rightEye.y - lips.y); 
        
        float scale1 = 200 / eye_distance; 
        float scale2 = 150 / eye_to_lips;

        // new_width and new_height are passed to TextureScale.Bilinear, and new_height also caps
        // crop_height below.
        int new_width = (int)(sourceImage.texture.width * scale1);
        int new_height = (int)(sourceImage.texture.height * scale2);
        
        TextureScale.Bilinear(sourceImage.texture as Texture2D, new_width, new_height);
        Vector2 scaled_leftEye = new Vector2(leftEye.x * scale1, leftEye.y*scale2);
        Vector2 scaled_rightEye = new Vector2(rightEye.x * scale1, rightEye.y* scale2);
        Vector2 scaled_lips = new Vector2(lips.x*scale1, lips.y*scale2); 

        // In the worked case, the scaled left eye is at y 450 and the lips at y 300, so crop_y =
        // 300 - 150 / 2 = 225 and is clamped at 0.
        float crop_y = scaled_lips.y - (scaled_leftEye.y - scaled_lips.y) / 2;
        if(crop_y < 0)
        {
            crop_y = 0; 
        }
        // crop_height is a top edge and not a height: 450 + 150 * 1.5 = 675, so crop_width = 675 -
        // 225 = 450.
        float crop_height = scaled_leftEye.y + (scaled_leftEye.y - scaled_lips.y) * 1.5f;
        if(crop_height > new_height)
        {
            crop_height = new_height;
        }
        float crop_width = crop_height - crop_y;
        // The square is centred between the eyes: (200 + 400) / 2 - 225 = 75, clamped at 0, giving
        // a 450x450 region from (75, 225).
        float crop_x = (scaled_leftEye.x + scaled_rightEye.x) / 2 - crop_width / 2;
        if(crop_x < 0)
        {
            crop_x = 0; 
        }
       

        Rect cropRectangle = new Rect(crop_x, crop_y, crop_width, crop_width); 
        int startX = Mathf.FloorToInt(cropRectangle.x);
        int startY = Mathf.FloorToInt(cropRectangle.y);
        int W = Mathf.FloorToInt(cropRectangle.width);
        int H = Mathf.FloorToInt(cropRectangle.height);
        // GetPixels throws if the square runs past the right or top edge of the texture; only the
        // left and bottom are clamped.
        Color[] pixels = (sourceImage.texture as Texture2D).GetPixels(startX, startY, W, H);
        Texture2D targetImage = new Texture2D(W, H);

        targetImage.SetPixels(pixels);
        targetImage.Apply();
        // The crop goes through TextureScale.Bilinear at 16 by 16, and point filtering keeps its
        // texels hard-edged on the model.
        TextureScale.Bilinear(targetImage, 16, 16); 
        targetImage.filterMode = FilterMode.Point;
        sourceImage.texture = targetImage;
        faceMaterial.mainTexture = sourceImage.texture;
        masky.SetActive(true); 
        UICanvas.SetActive(false);
        maleFemaleChoose.SetActive(false);
        //CHANGE UI 
        bottomToolbar.SetActive(true);
        topToolBar.SetActive(true);

    }

    /// <summary>
    /// Advances landmark placement by one step per call, converting the active marker's screen
    /// position into image pixels: (screen - origin) * sizeDelta / scaled size.
    /// </summary>
    public void EyePlacement()
    {
        // Once the gender panel is up, a further call applies the current sourceImage texture as
        // the face without the landmark crop.
        if (maleFemaleChoose.activeSelf)
        {
            faceMaterial.mainTexture = sourceImage.texture;
            masky.SetActive(true);
            UICanvas.SetActive(false);
            //CHANGE UI 
            bottomToolbar.SetActive(true);
            topToolBar.SetActive(true);
            
        }

        // The lips check comes first because after the right-eye step both eye markers are hidden,
        // and that state would otherwise match the right-eye branch again.
        if (lipsOutline.activeSelf)
        {
            float x = lipsOutline.transform.position.x;
            // The lips marker is read 64 units lower; then, on a 1080x1920 screen with a 512
            // sizeDelta, point (540, 1444) maps to (256, 286).
            float y = lipsOutline.transform.position.y - 64; 
            x = (x - x_0) * sourceImage.GetComponent<RectTransform>().sizeDelta.x / scaled_width;
            y = (y - y_0) * sourceImage.GetComponent<RectTransform>().sizeDelta.y / scaled_height;
            lips = new Vector2(x, y);
            instText.text = "Choose Gender"; 
            lipsOutline.SetActive(false);

            nextButton.SetActive(false);

            maleFemaleChoose.SetActive(true); 
        }

        else if (!eyeOutline.activeSelf)
        {
            instText.text = "Position Lips"; 
            eyeOutline_right.SetActive(false);
            lipsOutline.SetActive(true);
            // The right-eye reading is shifted 10 units right, and the left-eye reading below 10
            // units left.
            float x = eyeOutline_right.transform.position.x + 10; 
            float y = eyeOutline_right.transform.position.y;
            x = (x - x_0) * sourceImage.GetComponent<RectTransform>().sizeDelta.x / scaled_width;
            y = (y - y_0) * sourceImage.GetComponent<RectTransform>().sizeDelta.y / scaled_height;
            rightEye = new Vector2(x, y); 
        }

        else if (eyeOutline.activeSelf)
        {
            instText.text = "Position Right Eye"; 
            eyeOutline.SetActive(false);
            eyeOutline_right.SetActive(true);
            float x = eyeOutline.transform.position.x-10;
            float y = eyeOutline.transform.position.y;
            x = (x - x_0) * sourceImage.GetComponent<RectTransform>().sizeDelta.x / scaled_width;
            y = (y - y_0) * sourceImage.GetComponent<RectTransform>().sizeDelta.y / scaled_height;
            leftEye = new Vector2(x, y);
            //LOGING
            Debug.Log(x + " " + y); 
        }


    }
}
