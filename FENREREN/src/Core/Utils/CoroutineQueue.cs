/*
 * Runs queued enumerators cooperatively: each Update call advances one by a single MoveNext step,
 * moving through the list and wrapping to the start, and removes any enumerator that has finished.
 */
using System.Collections;
using System.Collections.Generic;

namespace FENREREN.Core.Utils
{
    public class CoroutineQueue
    {
        private List<IEnumerator> mCoroutines;
        /// <summary>
        /// -1 means nothing is queued; otherwise it indexes the enumerator the next Update steps.
        /// </summary>
        private int mCurrentIndex = -1;

        public CoroutineQueue()
        {
            mCoroutines = new List<IEnumerator>();
            mCurrentIndex = -1;
        }

        public CoroutineQueue(params IEnumerator[] startingIEnumerators) : this()
        {
            foreach (IEnumerator e in startingIEnumerators)
            {
                this.StartCoroutine(e);
            }
        }

        public void StartCoroutine(IEnumerator e)
        {
            mCoroutines.Add(e);

            if (mCurrentIndex == -1)
            {
                mCurrentIndex = 0;
            }
        }

        public void Update()
        {
            if (mCurrentIndex >= 0)
            {
                IEnumerator e = mCoroutines[mCurrentIndex++];

                if (!e.MoveNext())
                {
                    mCoroutines.Remove(e);
                }

                if (mCurrentIndex >= mCoroutines.Count)
                {
                    // Wraps to the start, or returns to -1 once every enumerator has finished, so
                    // Update becomes a no-op.
                    mCurrentIndex = mCoroutines.Count == 0 ? -1 : 0;
                }
            }
        }
    }
}
