/*
 * Collects outgoing lines from any thread under a lock and hands them out, oldest first, as one
 * batch.
 */
using System.Collections.Generic;

namespace ralletia
{
    /// <summary>
    /// 待发送命令行的线程安全先进先出队列
    /// </summary>
    public class DataQueue
    {
        private readonly Queue<string> _qLines = new Queue<string>();

        public void Insert(string strLine)
        {
            lock (_qLines)
            {
                _qLines.Enqueue(strLine);
            }
        }

        /// <summary>
        /// 取出并清空所有等待的行
        /// </summary>
        public string[] Take()
        {
            lock (_qLines)
            {
                // Copying and clearing under one lock means a line inserted meanwhile is never
                // lost or taken twice. An empty queue gives an empty array.
                string[] lines = _qLines.ToArray();
                _qLines.Clear();
                return lines;
            }
        }
    }
}
