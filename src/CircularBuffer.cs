/*
 * Keeps a 30000-byte ring of bytes that callers append to and consume from the front. append
 * copies new data after the last stored byte, getLineLength and pickIndex inspect the front, and
 * getAndRemove, remove and cleanUntil take bytes off it. Three indices describe the contents:
 * nCircularStart, nCircularSize and nCircularFirstFree, which the methods keep equal to (start +
 * size) wrapped at the array end. append, cleanUntil, getAndRemove, remove, getLineLength and
 * pickIndex all take one static lock object, which every instance shares. When a new block does
 * not fit, append discards everything stored before writing it.
 */
using System;
using System.IO.Ports;
using System.Drawing.Drawing2D;

namespace GALTAVEX
{
    public class CircularBuffer
    {
        /// <summary>
        /// Capacity in bytes; every index calculation wraps at this value, and append rejects any
        /// single block larger than it.
        /// </summary>
        static int CIRC_BUFF_SIZE = 30000; // 30KB
        /// <summary>
        /// Static, so calls on different CircularBuffer instances also wait for each other.
        /// </summary>
        static object LockObject = new object();

        byte[] circularBuffer = new byte[CIRC_BUFF_SIZE]; // 30KB
        int nCircularStart = 0; // first occupied 
        /// <summary>
        /// append writes here next; the other methods keep it at (nCircularStart + nCircularSize)
        /// modulo CIRC_BUFF_SIZE.
        /// </summary>
        int nCircularFirstFree = 0; // first free space
        int nCircularSize = 0; // occupied size

        public CircularBuffer()
        {
        }

        /// <summary>
        /// Copies the first size bytes of newBuff after the stored data and splits the copy at the
        /// array end when needed. A block larger than the whole array is dropped with a console
        /// message. A block that fits the array but not the free space first discards all stored
        /// bytes, so the newest data is kept.
        /// </summary>
        public void append(byte[] newBuff, int size)
        {
            lock (LockObject)
            {
                if (size > CIRC_BUFF_SIZE) // error
                {
                    System.Console.WriteLine("Error circular buffer: can not append buffer longer than: " + CIRC_BUFF_SIZE);
                    return;
                }

                if (size > CIRC_BUFF_SIZE - nCircularSize) // buffer overflow
                {
                    System.Console.WriteLine("!!! not place for new buffer: " + size + " bytes. Discard old buffer");
                    reset(); // circ buffer is empty now
                }

                // This is a strict less-than test. A block that ends exactly at the array end goes
                // to the split branch, where the second copy has zero length and
                // nCircularFirstFree becomes 0.
                if (nCircularFirstFree + size < CIRC_BUFF_SIZE)
                {
                    System.Array.Copy(newBuff, 0, circularBuffer, nCircularFirstFree, size);
                    nCircularFirstFree += size;
                }
                else
                {
                    // Example: nCircularFirstFree 29990 and size 20 put 10 bytes into 29990..29999
                    // and the other 10 into 0..9, and nCircularFirstFree becomes 10.
                    System.Array.Copy(newBuff, 0, circularBuffer, nCircularFirstFree, CIRC_BUFF_SIZE - nCircularFirstFree);
                    System.Array.Copy(newBuff, (CIRC_BUFF_SIZE - nCircularFirstFree),
                        circularBuffer, 0, size - (CIRC_BUFF_SIZE - nCircularFirstFree));
                    nCircularFirstFree = size - (CIRC_BUFF_SIZE - nCircularFirstFree);
                }
                nCircularSize += size;

                if (nCircularSize > CIRC_BUFF_SIZE) // buffer overflow discard old
                {
                    nCircularStart += (nCircularSize - CIRC_BUFF_SIZE);
                    nCircularSize = CIRC_BUFF_SIZE;
                }
            }
        }

        /// <summary>
        /// Drops bytes from the front until wantedByte is the first stored byte, and leaves that
        /// byte in place. If wantedByte never appears, the buffer ends up empty.
        /// </summary>
        public void cleanUntil(byte wantedByte)
        {
            lock (LockObject)
            {
                int nCounter = 0;

                // This uses the same strict test as append, so data that ends exactly at the array
                // end is handled by the wrapped branch below.
                if (nCircularStart + nCircularSize < CIRC_BUFF_SIZE)
                {
                    // Each removed byte raises nCircularStart and lowers nCircularSize by one, so
                    // the loop bound start + size stays fixed while i moves forward.
                    for (int i = nCircularStart; i < nCircularStart + nCircularSize; i++)
                    {
                        if (circularBuffer[i] != wantedByte)
                        {
                            circularBuffer[i] = 0; // not interested not wanted byte -> remove
                            nCircularStart++;
                            nCircularSize--;
                            nCounter++;
                        }
                        else return;
                    }

                    System.Console.WriteLine("** not found, removed: " + nCounter + ", new size: " + nCircularSize);
                }
                else // \--*** overflow
                {
                    int nOverflowCounter = 0;
                    // look after overflow (*---)
                    for (int i = nCircularStart; i < CIRC_BUFF_SIZE; i++)
                    {
                        if (circularBuffer[i] != wantedByte)
                        {
                            circularBuffer[i] = 0; // not interested not wanted byte -> remove
                            nCircularStart++;
                            nCircularSize--;
                            nOverflowCounter++;
                        } 
                        else
                        {
                            System.Console.WriteLine("** overflow, removed: " + nOverflowCounter + ", new size: " + nCircularSize);
                            return;
                        }
                    }
                    // look if in the beginning (--\) there is an end of buffer
                    for (int i = 0; i < nCircularFirstFree; i++)
                    {
                        if (circularBuffer[i] != wantedByte)
                        {
                            nCircularSize--;
                            nOverflowCounter++;
                        }
                        else
                        {
                            nCircularStart = i;
                            return; // found end
                        }
                    } // if end of buffer was not found: --*) all bytes cen be remove
                    System.Console.WriteLine("** overflow2, removed: " + nOverflowCounter + ", new size: " + nCircularSize);
                    // Nothing matched, so the empty buffer now starts where the next append will
                    // write.
                    nCircularStart = nCircularFirstFree;
                    nCircularSize = 0;
                }
            }
        }

        /// <summary>
        /// Prints the two front bytes as decimal numbers with no separator between them, so bytes 1
        /// and 2 print as __12. It reads outside the lock.
        /// </summary>
        public void printFirst2()
        {
            System.Console.WriteLine("__" + circularBuffer[nCircularStart] + circularBuffer[nCircularStart + 1]);
        }

        public int getSize()
        {
            return nCircularSize;
        }
        /// <summary>
        /// Returns the first nCount bytes as a new array and removes them from the buffer. When
        /// fewer than nCount bytes are stored it returns null and changes nothing.
        /// </summary>
        public byte[] getAndRemove(int nCount)
        {
            lock (LockObject)
            {
                if (nCircularSize < nCount)
                    return null;

                byte[] buff = new byte[nCount];

                // Here the data does not wrap; a read up to the array end brings start back to 0.
                if (nCircularStart + nCount <= CIRC_BUFF_SIZE)
                {
                    System.Array.Copy(circularBuffer, nCircularStart, buff, 0, nCount);
                    System.Array.Clear(circularBuffer, nCircularStart, nCount); // fill with 0
                    nCircularStart = (nCircularStart + nCount) % CIRC_BUFF_SIZE;
                    nCircularSize -= nCount;
                }
                else // overflow
                {
                    // Wrapped read, for example start 29995 and nCount 10: bytes 29995..29999 and
                    // then 0..4 are copied, and remove moves start to (29995 + 10) % 30000 = 5.
                    // remove takes the lock again, which C# allows on the thread that already
                    // holds it.
                    System.Array.Copy(circularBuffer, nCircularStart, buff, 0, CIRC_BUFF_SIZE - nCircularStart);
                    System.Array.Copy(circularBuffer, 0, buff, CIRC_BUFF_SIZE - nCircularStart, 
                        nCount - (CIRC_BUFF_SIZE - nCircularStart));
                    System.Array.Clear(circularBuffer, nCircularStart, CIRC_BUFF_SIZE - nCircularStart); // fill with 0
                    System.Array.Clear(circularBuffer, 0, nCount - (CIRC_BUFF_SIZE - nCircularStart)); // fill with 0
                    // we better fill with zeros, because we copied junk(circular) instead of a message (fill empty spaces with 0)
                    remove(nCount);
                }

                // Writes a console warning for each start position from 1 to nCount - 4 where the
                // bytes '$', 'P', 'S' begin. Position 0 is not checked, and the block is returned
                // in every case.
                for (int i = 1; i < nCount - 3; i++)
                {
                    if (buff[i] == '$' && buff[i + 1] == 'P' && buff[i + 2] == 'S')
                        System.Console.WriteLine("!!!! WRONG !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!! i: " + i);
                }

                return buff;
            }
        }

        /// <summary>
        /// Discards up to nRemoveCount bytes from the front. Modulo indexing lets one loop zero a
        /// range that wraps. A count above the stored size is clamped, so the buffer is emptied; a
        /// count of zero or less does nothing.
        /// </summary>
        public void remove(int nRemoveCount)
        {
            if (nRemoveCount <= 0)
                return;
            lock (LockObject)
            {

                if (nCircularSize < nRemoveCount)
                    nRemoveCount = nCircularSize;

                for (int i = 0; i < nRemoveCount; i++)
                {
                    circularBuffer[(i + nCircularStart) % CIRC_BUFF_SIZE] = 0;
                }

                nCircularStart = (nCircularStart + nRemoveCount) % CIRC_BUFF_SIZE;
                // overflow control
                if (nCircularSize < nRemoveCount) // error
                {
                    nCircularSize = nRemoveCount;
                }
                nCircularSize -= nRemoveCount;
            }
        }

        /// <summary>
        /// Returns the length of the first line including its 13, 10 pair, or -1 when no such pair
        /// is stored. Example: stored bytes A, B, 13, 10, C give 4. Each pair is tested at i and i
        /// + 1, so every loop stops one byte before the end of its range.
        /// </summary>
        public int getLineLength()
        {
            int nLength = 0;

            lock (LockObject)
            {
                // This test uses <=, unlike append and cleanUntil, so data ending exactly at the
                // array end is scanned as one unwrapped run.
                if (nCircularStart + nCircularSize <= CIRC_BUFF_SIZE)
                {
                    for (int i = nCircularStart; i < (nCircularStart + nCircularSize - 1); i++)
                    {
                        if (circularBuffer[i] == 13 && circularBuffer[i + 1] == 10)
                        {
                            return nLength + 2;
                        }
                        else
                            nLength++;
                    }
                }
                else
                {
                    for (int i = nCircularStart; i < CIRC_BUFF_SIZE - 1; i++)
                    {
                        if (circularBuffer[i] == 13 && circularBuffer[i + 1] == 10)
                        {
                            return nLength + 2;
                        }
                        else
                            nLength++;
                    }
                    // chec the end-Fisrt line
                    if (circularBuffer[CIRC_BUFF_SIZE - 1] == 13 && circularBuffer[0] == 10)
                        return nLength + 2;
                    else
                        nLength++;

                    // The pair that straddles the array end (index CIRC_BUFF_SIZE - 1, then 0) has
                    // already been tested. This loop continues the count from the first loop, so
                    // the length is still measured from nCircularStart.
                    for (int i = 0; i < nCircularFirstFree - 1; i++)
                    {
                        if (circularBuffer[i] == 13 && circularBuffer[i + 1] == 10)
                        {
                            return nLength + 2;
                        }
                        else
                            nLength++;
                    }
                }
            }

            // not found
            return -1; // lack of eol
        }

        /// <summary>
        /// Maps an offset from the front to an array index, wrapping once at the array end. With
        /// nCircularStart 29998 and nIndex 5 it reads index 3.
        /// </summary>
        public byte pickIndex(int nIndex)
        {
            // overflow
            lock (LockObject)
            {
                if (nCircularStart + nIndex < CIRC_BUFF_SIZE)
                {
                    return circularBuffer[nCircularStart + nIndex];
                }
                else
                    return circularBuffer[nCircularStart + nIndex - CIRC_BUFF_SIZE];
            }
        }

        /// <summary>
        /// Empties the buffer by resetting the indices only; the stored bytes are not zeroed. It
        /// takes no lock itself, and append calls it while already holding LockObject.
        /// </summary>
        public void reset()
        {
            nCircularStart = 0;
            nCircularFirstFree = 0;
            nCircularSize = 0;
        }
    }
}
