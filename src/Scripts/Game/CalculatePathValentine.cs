/*
 * Draws a Bezier curve through the positions of the "linePoint" children and splits it between two
 * LineRenderers at a level-dependent fraction. DrawLine gathers the control points, and
 * GetPathPoints samples the curve into the shared Pathpoints list. It uses GetPointNumber for the
 * sample count and GetPoint for each position. The first part of the samples goes to line1 and the
 * rest to line2, and then both lines are scaled to the screen aspect. Update lets the S key step
 * through levels 1 to 13.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class CalculatePathValentine : MonoBehaviour
{
    public Transform lineParent;
    public GameObject linePage;
    public GameObject linePageFlip;
    List<Transform> pageList;

    private List<Transform> transforms;
    private List<Vector3> points;
    private List<Vector3> Pathpoints;
    /// <summary>
    /// Assigned in Awake, so whichever instance awakens last is the one returned.
    /// </summary>
    private static CalculatePathValentine instance;
    public static CalculatePathValentine Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }


    /// <summary>
    /// Appends number+1 samples, with t running from 0 to 1 inclusive. Pathpoints must already
    /// exist, which DrawLine ensures by creating it first.
    /// </summary>
    void GetPathPoints(List<Vector3> points)
    {
        int number = GetPointNumber(points);
        for (int i = 0; i <= number; i++)
        {
            Pathpoints.Add(GetPoint(points, number, i));
        }
    }

    /// <summary>
    /// This is De Casteljau evaluation: each pass lerps adjacent pairs at t = Index/pointNumber and
    /// recurses until two points remain, which get one final lerp. pointNumber is a float, so the
    /// division is not integer division.
    /// </summary>
    private Vector3 GetPoint(List<Vector3> points, float pointNumber, int Index)
    {
        List<Vector3> tempPoints = new List<Vector3>();
        Vector3 tempPoint = new Vector3();
        if (points.Count > 2)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                tempPoint = Vector3.Lerp(points[i], points[i + 1], Index / pointNumber);
                tempPoints.Add(tempPoint);
            }
        }
        else if (points.Count == 2)
        {
            tempPoint = Vector3.Lerp(points[0], points[1], Index / pointNumber);
        }
        else
        {
            tempPoint = points[0];
        }
        if (tempPoints.Count >= 2)
        {
            tempPoint = GetPoint(tempPoints, pointNumber, Index);
        }
        return tempPoint;
    }

    /// <summary>
    /// Sets the sample spacing from the polyline length, with one sample per unit for long paths
    /// and two per unit for short ones. For example, length 10 over 4 points returns 10, while
    /// length 3 over 4 points returns 6.
    /// </summary>
    int GetPointNumber(List<Vector3> points)
    {
        float length = 0;
        for (int i = 0; i < points.Count - 1; i++)
        {
            length += Vector3.Distance(points[i], points[i + 1]);
        }
        if (length > points.Count)
        {
            return (int)(length / 1f);
        }
        else
            return (int)(length / 0.5f);
    }

    public void DrawLine(int curLevel)
    {
        LineRenderer line1 = transform.Find("line1").GetComponent<LineRenderer>();
        LineRenderer line2 = transform.Find("line2").GetComponent<LineRenderer>();
        Transform linePoint = transform.Find("linePoint");

        transforms = new List<Transform>();
        for (int i = 0; i < linePoint.childCount; i++)
        {
            transforms.Add(linePoint.GetChild(i));
        }
        points = new List<Vector3>();
        for (int i = 0; i < transforms.Count; i++)
        {
            points.Add(transforms[i].position);
        }
        Pathpoints = new List<Vector3>();

        GetPathPoints(points);

        List<Vector3> linePoints1 = new List<Vector3>();
        List<Vector3> linePoints2 = new List<Vector3>();
        // Fraction of the path drawn in line1 for each level. curLevel must be between 1 and 13,
        // or the index is out of range.
        float[] scale = new float[13] { 0, 0.079f, 0.142f, 0.278f, 0.360f, 0.42f, 0.5f, 0.6f, 0.65f, 0.74f, 0.845f, 0.92f, 1f };
        // For example, 101 samples at level 3 give 0.142*101 = 14.34, which becomes 14. Then line1
        // takes indices 0–13 and line2 takes 14–100, and level 1 leaves line1 empty.
        int lineLength = (int)(scale[curLevel - 1] * Pathpoints.Count);
        for (int i = 0; i < lineLength; i++)
        {
            linePoints1.Add(Pathpoints[i]);
        }
        for (int i = lineLength; i < Pathpoints.Count; i++)
        {
            linePoints2.Add(Pathpoints[i]);
        }
        Vector3[] v1 = linePoints1.ToArray();
        Vector3[] v2 = linePoints2.ToArray();
        line1.positionCount = v1.Length;
        line2.positionCount = v2.Length;
        line1.SetPositions(v1);
        line2.SetPositions(v2);
        // The aspect checks run in order with a ±0.1 tolerance, so the first match wins. A ratio
        // of 2.08 matches 2.16 before 2 and gets scale 14, and ratios matching none leave the
        // scale unchanged.
        if (Mathf.Abs(Screen.height * 1f / Screen.width - 1.77f) < 0.1f)//16：9
        {
            line1.transform.localScale = new Vector3(11.5f, 11.5f, 1f);
            line2.transform.localScale = new Vector3(11.5f, 11.5f, 1f);

        }
        else if (Mathf.Abs(Screen.height * 1f / Screen.width - 2.16f) < 0.1f)//19.5：9
        {
            line1.transform.localScale = new Vector3(14f, 14f, 1f);
            line2.transform.localScale = new Vector3(14f, 14f, 1f);

        }
        else if (Mathf.Abs(Screen.height * 1f / Screen.width - 2f) < 0.1f)//18：9
        {
            line1.transform.localScale = new Vector3(13f, 13f, 1f);
            line2.transform.localScale = new Vector3(13f, 13f, 1f);

        }
        else if (Mathf.Abs(Screen.height * 1f / Screen.width - 2.33f) < 0.1f)//21：9
        {
            line1.transform.localScale = new Vector3(15f, 15f, 1f);
            line2.transform.localScale = new Vector3(15f, 15f, 1f);

        }
    }

    int index = 1;
    private void Update()
    {
        // The first press draws level 1. index stops at 13, so later presses redraw the full line.
        if (Input.GetKeyDown(KeyCode.S))
        {
            DrawLine(index);
            if (index < 13)
            {
                index++;
            }
        }
    }




}
