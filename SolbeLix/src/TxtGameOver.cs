/*
 * Runs the game-over panel. Awake and OnEnable reset it each time it appears: new-record text
 * hidden, game-over text opaque, retry button shown, return buttons at their default height and
 * backdrop transparent. setScore then fills the score, chain and retry texts and dims the
 * backdrop. IsNewRecord arms a two-second delay, after which Update cross-fades the new-record and
 * game-over texts in a repeating pulse.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using PathologicalGames;
using SolbeLix;

public class TxtGameOver : MonoBehaviour {

    private TextMeshPro scoreTXT;
    private float alphaNewRecord;
    private TextMeshPro newrecordmesh;
    private TextMeshPro chainPointsTXT;
    public TextMeshPro txtGameOver;
    private bool fadeout;
    private float waitTime;
    private bool newrecord;
    public GameObject txtScore;
    public GameObject txtNewRecord;
    public GameObject txtChainPoints;
    public TextMeshPro txtRetry;
    public GameObject RetryBtn;
    public Transform ReturnContainer;
    public TextMeshPro RetryCostTXT;
    public tk2dSprite background;
    public Transform centerContainer;

    void Awake()
    {
        scoreTXT = txtScore.GetComponent<TextMeshPro>();
        newrecordmesh = txtNewRecord.GetComponent<TextMeshPro>();
        chainPointsTXT = txtChainPoints.GetComponent<TextMeshPro>();
        newrecordmesh.color = new Color(newrecordmesh.color.r, newrecordmesh.color.g, newrecordmesh.color.b, 0);
        txtGameOver.color = new Color(txtGameOver.color.r, txtGameOver.color.g, txtGameOver.color.b, 1);
        ReturnContainer.localPosition = new Vector3(0, -49.85438f, 0);
        background.color = new Color(0, 0, 0, 0);
    }

    public void OnEnable()
    {
        newrecord = false;
        newrecordmesh.color = new Color(newrecordmesh.color.r, newrecordmesh.color.g, newrecordmesh.color.b, 0);
        txtGameOver.color = new Color(txtGameOver.color.r, txtGameOver.color.g, txtGameOver.color.b, 1);
        RetryBtn.SetActive(true);
        ReturnContainer.localPosition = new Vector3(0, -49.85438f, 0);
        background.color = new Color(0, 0, 0, 0);
    }

    public void OnDisable()
    {
        background.color = new Color(0, 0, 0, 0);
        // This works because StartNewRecord is started by its string name; it cancels the pending
        // delay if the panel closes within two seconds.
        StopCoroutine("StartNewRecord");
    }

    public void IsNewRecord()
    {
        fadeout = false;
        alphaNewRecord = 0;
        StartCoroutine("StartNewRecord");
    }

    IEnumerator StartNewRecord()
    {
        yield return new WaitForSeconds(2);
        newrecord = true;
    }

    /// <summary>
    /// A retries value of zero removes the retry button and raises the remaining containers to
    /// close the gap.
    /// </summary>
    public void setScore(int score, int retries, int retrycost)
    {
        RetryCostTXT.text = retrycost.ToString();
        // Integer division drops the remainder: a score of 12,345 gives 12 chain points. "N0" adds
        // the current culture's group separators, e.g. "12,345".
        int chainpoints = score / 1000;
        scoreTXT.text = Language.Get("YOUR_SCORE") + " " + score.ToString("N0");
        int perthousand = 1000;
        chainPointsTXT.text = "/ " + perthousand.ToString("N0") + " = " +  chainpoints.ToString("N0");
        if(retries == 0)
        {
            RetryBtn.SetActive(false);
            ReturnContainer.localPosition = new Vector3(0, -23.38206f, 0);
            centerContainer.localPosition = new Vector3(0, -13.236f, 0);
        }
        else
        {

            txtRetry.text = Language.Get("TXTRETRY") + " (" + retries.ToString() + ")";
            // Rebuilds the mesh now so its bounds match the new text before they are read. The
            // label is then placed at its half-width minus 0.65.
            txtRetry.ForceMeshUpdate();
            txtRetry.transform.localPosition = new Vector3(txtRetry.mesh.bounds.extents.x - 0.65f, txtRetry.transform.localPosition.y, txtRetry.transform.localPosition.z);
            centerContainer.localPosition = Vector3.zero;
        }
        background.color = new Color(0, 0, 0, 0.589f);
    }

    void Update()
    {
        if (newrecord)
        {
            // waitTime holds each end of the pulse for 0.6 s. At 0.6 alpha per second a full fade
            // takes about 1.67 s, so one cycle lasts about 4.5 s.
            if(waitTime > 0)
            {
                waitTime -= Time.deltaTime;
            }
            else
            {
                if (fadeout)
                {
                    alphaNewRecord -= Time.deltaTime * 0.6f;
                    if (alphaNewRecord <= 0)
                    {
                        alphaNewRecord = 0;
                        fadeout = false;
                        waitTime = 0.6f;
                    }
                    newrecordmesh.color = new Color(newrecordmesh.color.r, newrecordmesh.color.g, newrecordmesh.color.b, alphaNewRecord);
                }
                else
                {
                    alphaNewRecord += Time.deltaTime * 0.6f;
                    if (alphaNewRecord >= 1)
                    {
                        alphaNewRecord = 1;
                        fadeout = true;
                        waitTime = 0.6f;
                    }
                    newrecordmesh.color = new Color(newrecordmesh.color.r, newrecordmesh.color.g, newrecordmesh.color.b, alphaNewRecord);
                }
            }
            // The game-over text shows the complement of the new-record alpha, e.g. 0.3 gives 0.7,
            // so the two texts swap places.
            txtGameOver.color = new Color(txtGameOver.color.r, txtGameOver.color.g, txtGameOver.color.b, 1.0f - alphaNewRecord);
        }
    }

    
}
