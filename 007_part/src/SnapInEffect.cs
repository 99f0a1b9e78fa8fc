/*
 * Drives a fading blink through shared static state: SetFlagToBlink enables it, Start resets the
 * counters only when enabled, each Update call advances the fade, and GetColor lowers a color's
 * alpha to match while a blink runs.
 */
using UnityEngine;

//just a blinking for snapin.
internal class SnapInEffect
{
    private static bool m_isBlinkForSnapIn = false;
    private static bool m_isBlinkForSpanInStarted = false;
    private const float blinkSpeed = 0.2f;
    private static int m_TotalBlinkCount = 1;
    private static int m_CurrentBlinkCount = 1;

    static float m_Cnt = 0;

    public static void Start()
    {
        if (m_isBlinkForSnapIn)
        {
            m_Cnt = 0;
            m_CurrentBlinkCount = 1;
            m_isBlinkForSpanInStarted = true;
        }
    }

    public static void SetFlagToBlink(bool bValue)
    {
        m_isBlinkForSnapIn = bValue;
    }

    public static void GetColor(ref Color color)
    {
        if (m_isBlinkForSpanInStarted)
        {
            color.a = 1 - m_Cnt;
        }
    }

    public static void Update()
    {
        if (m_isBlinkForSpanInStarted)
        {
            m_Cnt += blinkSpeed;
            // Once the fade passes 1, it restarts from 0 until m_TotalBlinkCount cycles finish;
            // with a total of 1, the first pass ends the blink.
            if (m_Cnt > 1.0)
            {
                if (m_CurrentBlinkCount >= m_TotalBlinkCount)
                {
                    m_isBlinkForSpanInStarted = false;
                }
                else
                {
                    m_CurrentBlinkCount++;
                }
                m_Cnt = 0;
            }
        }
    }

};
