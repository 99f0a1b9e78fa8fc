/*
 * Picks a graphics quality index from 0 to 5 by comparing the GPU pixel fill rate with a load
 * derived from the current screen size. A higher index means the fill rate beat more thresholds.
 * If the fill rate is unknown, it is estimated first from shader level, core count and video
 * memory.
 */
using UnityEngine;
public class AutoDetectGraphicPerformance
{
    public static int getAutoChooseQualityLevel()
    {
        int shaderLevel = SystemInfo.graphicsShaderLevel;
        int fillRate = SystemInfo.graphicsPixelFillrate;
        int graphicsMemorySize = SystemInfo.graphicsMemorySize;
        int coreCount = SystemInfo.processorCount;

        // A negative fill rate means it is unknown. The estimate below starts from the shader
        // level, then scales by cores and memory. For example, shader level 35 gives 3000, four
        // cores make it 6000 and 1024 MB makes it 12000.
        if (fillRate < 0)
        {
            if (shaderLevel < 10)
            {
                fillRate = 1000; // estimated 960P
            }
            else if (shaderLevel < 20)
            {
                fillRate = 1300; // estimated 1080P
            }
            else if (shaderLevel < 30)
            {
                fillRate = 2000; // estimated 2K
            }
            else
            {
                fillRate = 3000; // estimated 4K
            }

            if (coreCount >= 6)
            {
                fillRate *= 3;
            }
            else if (coreCount >= 3)
            {
                fillRate *= 2;
            }

            if (graphicsMemorySize >= 512)
            {
                fillRate *= 2;
            }
            else if (graphicsMemorySize <= 128)
            {
                fillRate /= 2;
            }
        }

        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        // This is the screen load figure. For 1920x1080 it is (2073600 + 120000) * 3e-05 = 65.808.
        float pixelNum = (screenWidth * screenHeight + 120000) * 3e-05f;

        float[] requireMultiply = { 5, 30, 80, 160, 600, 960 };
        Debug.Log(fillRate + ", " + pixelNum * requireMultiply[5]);
        int idx = 0;
        // The index stops at the first threshold pixelNum * requireMultiply[idx + 1] that the fill
        // rate does not exceed. With 12000 and 65.808 the thresholds 1974, 5265 and 10529 are all
        // passed, and 39485 is not, so the index is 3.
        for (; idx < 5; ++idx)
        {
            if (fillRate <= pixelNum * requireMultiply[idx + 1])
            {
                break;
            }
        }

        // This is 5 when the fill rate exceeds every threshold.
        return idx;
    }
}
