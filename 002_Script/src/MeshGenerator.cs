/*
 * Keeps a lock-guarded queue of LDrawModel objects. On each Update it dequeues them and drops the
 * intermediate vertex, index, UV, texture and color arrays for each mesh kind whose mesh field is
 * set. Start creates the queue and publishes the component through Current. OnDestroy clears
 * Current.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshGenerator : MonoBehaviour
{
    /// <summary>
    /// Null before Start runs and after OnDestroy, so callers must check it before calling Add.
    /// </summary>
    public static MeshGenerator Current;

    public static object _lockRoot = new object();

    private Queue<LDrawModel> waitingQueue;

    public void Add(LDrawModel model)
    {
        lock (_lockRoot)
        {
            // The lock covers the enqueue; Update dequeues under the same lock. Add before
            // Start has run meets a null queue.
            waitingQueue.Enqueue(model);
        }
    }

    void Start()
    {
        waitingQueue = new Queue<LDrawModel>();
        Current = this;
    }

    /// <summary>
    /// Handles at most 100 models per frame, and the rest wait for later frames. The lock is held
    /// only for each dequeue, so Add is not blocked while the arrays are released.
    /// </summary>
    void Update()
    {
        int num = 0;
        while (num < 100)
        {
            LDrawModel lDrawModel;
            lock (_lockRoot)
            {
                if (waitingQueue.Count == 0)
                {
                    break;
                }
                lDrawModel = waitingQueue.Dequeue();
            }
            num++;
            // The three properties are read before the fields are checked. A kind's arrays are
            // released only when its mesh field is non-null after those reads; otherwise they stay
            // on the model.
            var meshForFace = lDrawModel.MeshForFace;
            var meshForEdge = lDrawModel.MeshForEdge;
            var meshForColoredFace = lDrawModel.MeshForColoredFace;
            if (lDrawModel.meshForEdge != null)
            {
                if (lDrawModel.m_vertexArray_edge != null)
                {
                    lDrawModel.m_vertexArray_edge = null;
                }

                if (lDrawModel.m_indexArray_edge != null)
                {
                    lDrawModel.m_indexArray_edge = null;
                }
            }

            if (lDrawModel.meshForFace != null)
            {
                if (lDrawModel.m_vertexArray_face != null)
                {
                    lDrawModel.m_vertexArray_face = null;
                }

                if (lDrawModel.m_indexArray_face != null)
                {
                    lDrawModel.m_indexArray_face = null;
                }

                if (lDrawModel.m_uvArray_face != null)
                {
                    lDrawModel.m_uvArray_face = null;
                }

                if (lDrawModel.m_textureUVArray_face != null)
                {
                    lDrawModel.m_textureUVArray_face = null;
                }
            }

            if (lDrawModel.meshForColoredFace != null)
            {
                if (lDrawModel.m_vertexArray_coloredface != null)
                {
                    lDrawModel.m_vertexArray_coloredface = null;
                }

                if (lDrawModel.m_indexArray_coloredface != null)
                {
                    lDrawModel.m_indexArray_coloredface = null;
                }

                if (lDrawModel.m_colorArray_coloredface != null)
                {
                    lDrawModel.m_colorArray_coloredface = null;
                }

                if (lDrawModel.m_uvArray_coloredface != null)
                {
                    lDrawModel.m_uvArray_coloredface = null;
                }
            }
        }
    }
    
    void OnDestroy()
    {
        Current = null;
    }
}
