/*
 * Floating score label that rises 6 units per second, holds full alpha for timeToHide, then fades
 * at 1 alpha per second and despawns to the "Prefabs" pool at zero. setScore holds for 1 s and
 * setBigScore for 2 s, so labels live about 2 s and 3 s. Both tint the text from white at the top
 * to the given color at the bottom.
 */
using UnityEngine;
using PathologicalGames;
using TMPro;

public class scoreTXTup : MonoBehaviour {

    [SerializeField] private TextMeshPro text;
    [SerializeField] private Transform trans;
    private float timeToHide;
    private float alpha;
    
    /// <summary>
    /// Resets the timer and alpha, so each call restarts the rise and fade from the beginning.
    /// </summary>
    public void setScore(string score, Color color)
    {
        timeToHide = 1.0f;
        alpha = 1.0f;
        text.text = score;
        VertexGradient vertexGradient = new VertexGradient();
        vertexGradient.bottomLeft = color;
        vertexGradient.bottomRight = color;
        vertexGradient.topLeft = Color.white;
        vertexGradient.topRight = Color.white;
        text.colorGradient = vertexGradient;
        text.color = Color.white;
    }

    public void setBigScore(string score, Color color)
    {
        timeToHide = 2.0f;
        alpha = 1.0f;
        text.text = score;
        VertexGradient vertexGradient = new VertexGradient();
        vertexGradient.bottomLeft = color;
        vertexGradient.bottomRight = color;
        vertexGradient.topLeft = Color.white;
        vertexGradient.topRight = Color.white;
        text.colorGradient = vertexGradient;
        text.color = Color.white;
    }

    void Update()
    {
        trans.Translate(0, 6 * Time.deltaTime, 0);
        timeToHide -= Time.deltaTime;
        if(timeToHide <= 0)
        {

            alpha -= Time.deltaTime;
            text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
        }
        if(alpha <= 0)
            PoolManager.Pools["Prefabs"].Despawn(trans);
    }


    
}
