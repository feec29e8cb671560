/*
 * Keeps IComparable items in an array-backed binary max-heap, where slot i has children at 2i+1
 * and 2i+2, so GetTop returns the greatest item. Insert writes the item to the next free slot and,
 * unless bubble is false, swaps it upward past smaller parents. An insert with bubble false leaves
 * the item where it lands and sets a flag. GetTop then runs BubbleCreated before it reads the root,
 * and it needs at least one item.
 */
using System;

namespace GenLib.Utils
{
    internal class Heap
    {
        private int _numberOfNodes;

        /// <summary>
        /// Heap array; only the first _numberOfNodes slots hold items.
        /// </summary>
        private IComparable[] data;
        /// <summary>
        /// Set by any insert made without floating up; nothing in this class clears it afterwards.
        /// </summary>
        private bool bubbleNextDequeue;
            
        public Heap()
        {
            _numberOfNodes = 0;
            data = new IComparable[50];
            bubbleNextDequeue = false;
        }

        public Heap(int size)
        {
            _numberOfNodes = 0;
            data = new IComparable[size];
            bubbleNextDequeue = false;
        }

        public bool isEmpty()
        {
            return _numberOfNodes == 0;
        }

        public void Insert(IComparable o)
        {
            Insert(o, true);
        }

        public void Insert(IComparable o, bool bubble)
        { 
            bool complete = false;

            int index = _numberOfNodes;

            if (bubbleNextDequeue || !bubble)
            {
                bubbleNextDequeue = true;
            }
                
            // A full array grows by 20 slots, copying items in order; e.g. the default 50 becomes
            // 70.
            if (_numberOfNodes == data.Length)
            {
                IComparable[] temp = new IComparable[data.Length + 20];

                for (int i = 0; i < data.Length; i++)
                {
                    temp[i] = data[i];
                }

                data = temp;
            }

            //Add to next space in heap
            data[index] = o;

            //Float up until correct position is found
            while (!complete && (bubble) && (index != 0))
            {
                // The parent of slot index is (index - 1) / 2; e.g. slot 5 compares with slot 2.
                // An equal value ends the climb.
                if (data[index].CompareTo(data[(index - 1) / 2]) > 0) //Swap if parents value is lesser
                {
                    IComparable temp = data[index];
                    data[index] = data[(index - 1) / 2];
                    data[(index - 1) / 2] = temp;

                    index = ((index - 1) / 2);
                }
                else
                {
                    complete = true; //If parent is larger -> correct spot has been found
                }
            }

            // The count rises only after placement, so index above started at the first free slot.
            _numberOfNodes++;
        }

        
        //When dequeued is called, shifts down the queue to correct spot
        public IComparable GetTop()
        {
            // Items inserted without floating up are lifted first, so the root read here is the
            // greatest item.
            if (bubbleNextDequeue)
            {
                BubbleCreated();
            }

            IComparable ret = data[0];
            // The last item fills the root, and its old slot is nulled before the count drops, so
            // the sift-down only sees live items.
            data[0] = data[_numberOfNodes - 1];
            data[_numberOfNodes - 1] = null;
            _numberOfNodes--;
            
            int index = 0;
            int i = 0;
            
            // Caps the sift-down at floor(log2 n) steps; e.g. 6 remaining items give 2.
            int maxHeight = (int)(Math.Log(_numberOfNodes) / Math.Log(2));
            
            bool flagSwap = true;

            //Float down until correct position has been found
            while (i < maxHeight && flagSwap)
            {
                i++;
                
                flagSwap = false;

                int left = (index * 2) + 1;
                int right = left + 1;
                int larger = left;

                //Pick the larger of the two children
                if (right < _numberOfNodes && data[right].CompareTo(data[left]) > 0)
                {
                    larger = right;
                }

                // When index is a leaf, larger lies past the count, so no swap happens and the
                // loop ends.
                if (larger < _numberOfNodes && data[index].CompareTo(data[larger]) < 0) //Swap if child is larger
                {
                    IComparable temp = data[index];
                    data[index] = data[larger];
                    data[larger] = temp;

                    index = larger;

                    flagSwap = true;
                }
            }
            
            return ret;
        }
        
        //Used to reassert priority queue after top is removed
        private void BubbleCreated()
        {
            int height = (int)(Math.Log(_numberOfNodes) / Math.Log(2));
            // Works from the deepest level up to level 1, where level h spans slots 2^h - 1 to
            // 2^(h+1) - 2; e.g. level 2 is slots 3 to 6.
            for (int h = height; h > 0; h--)
            {
                int max = (int)(Math.Pow(2, (h + 1)) - 1);
                for (int i = (int)(Math.Pow(2, h) - 1); i < max && i < _numberOfNodes; i++)
                {
                    // Each node larger than its parent swaps with it once in this single pass.
                    if (data[i].CompareTo(data[(i - 1) / 2]) > 0)
                    {
                        IComparable temp = data[i];
                        data[i] = data[(i - 1) / 2];
                        data[(i - 1) / 2] = temp;
                    }
                }
            }      
        }
    }
}
