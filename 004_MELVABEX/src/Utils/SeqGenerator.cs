/*
 * Hands out increasing unsigned sequence numbers kept in a text file, one value per line.
 * Generator maps the configured Path to a physical path once per instance when a web request is
 * active. It then takes a lock shared by all instances in the process. If the file is missing, it
 * creates it with the start value. Otherwise it reads only the file's tail, parses the last line,
 * and appends that value plus one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 类名：SeqGenerator
    /// 功能：TXT文件序列值
    /// 属性：所在TXT文件
    /// </summary>
    public partial class SeqGenerator : ISeqGenerator
    {
        private string path;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// 初始化构造
        /// </summary>
        public SeqGenerator() {
            // The parameterless constructor is chosen for new SeqGenerator(), so the default
            // argument below is used only when a caller names it.
            Initialize();            
        }

        /// <summary>
        /// 带参初始化构造
        /// </summary>
        /// <param name="path">指定位置[可以不配置]</param>
        public SeqGenerator(string path = "")
        {
            Initialize();

            // A null or empty argument leaves Path as Initialize set it.
            if (!string.IsNullOrEmpty(path))
            {
                this.Path = path;
            }
        }

        /// <summary>
        /// 静态成员初始化
        /// </summary>
        private static object _lock = new object();
        private bool _init = false;

        /// <summary>
        /// 生成TXT文件序列值
        /// </summary>
        /// <param name="start">起始值</param>
        /// <returns></returns>
        public uint Generator(uint start = 1)
        {
            //备份起始值
            uint result = start;
            //配置Path物理路径
            if (!_init)//仅执行一次
            {
                // MapPath runs only inside a web request, so outside one the path is used as
                // given.
                if (HttpContext.Current != null)
                {
                    this.Path = HttpContext.Current.Server.MapPath(this.Path);
                }
                // Each instance maps its own path once.
                _init = true;
            }
            // lockTaken is set by Monitor.Enter itself, so the outer finally releases the lock
            // only if it was actually acquired.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);

                FileStream fs = null;
                StreamWriter sw = null;
                StreamReader sr = null;
                try
                {
                    // On first use the directory and file are created and the start value is
                    // written and returned unchanged.
                    if (!File.Exists(this.Path))
                    {
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.Path));
                        fs = File.Create(this.Path);
                        sw = new StreamWriter(fs);
                        sw.WriteLine(result.ToString());
                        sw.Flush();
                    }
                    else
                    {
                        fs = File.OpenRead(this.Path);
                        FileInfo fileInfo = new FileInfo(this.Path);
                        sr = new StreamReader(fs);

                        // 12 characters are enough to hold the widest uint (10 digits) plus a CR
                        // LF pair. For example, a 30-byte file is read from position 18.
                        int readBuffer = uint.MaxValue.ToString().Length + 2;//读取buffer长度(取该长度数据)
                        int position = Convert.ToInt32(fileInfo.Length - readBuffer);
                        // Files shorter than the buffer are read whole. An empty file yields no
                        // characters, so start is appended.
                        if (position < 0)
                        {
                            position = 0;
                            readBuffer = Convert.ToInt32(fileInfo.Length);
                        }

                        //读取文件尾部buffer
                        char[] words = new char[readBuffer];
                        sr.BaseStream.Seek(position, SeekOrigin.Begin);//直接定位到指定位置，速度快
                        sr.Read(words, 0, readBuffer);
                        // Closing the reader also releases fs, which must happen before
                        // AppendAllLines reopens the read-only file for writing.
                        sr.Close();
                        sr = null;

                        int i = words.Length;
                        int last = i - 1;
                        int secondLast = i - 2;
                        Stack<char> stack = new Stack<char>();
                        // Scans backwards, skipping newline characters only in the final two slots
                        // and stopping at any earlier newline. For "1\r\n2\r\n", indexes 5 and 4
                        // are skipped, '2' is pushed, and index 2 stops the scan.
                        while (i > 0)
                        {
                            char ch = words[--i];
                            if (ch == '\r' || ch == '\n')
                            {
                                if (i == last || i == secondLast)
                                {
                                    continue;
                                }
                                break;
                            }
                            stack.Push(ch);
                        }

                        if (stack.Count > 0)
                        {
                            // The stack enumerates in reverse push order, which restores the
                            // line's original character order.
                            string line = string.Join("", stack);//倒序反转过来
                            // A non-numeric last line makes Convert.ToUInt32 throw, and the
                            // exception passes through both finally blocks.
                            result = Convert.ToUInt32(line) + 1;//上一记录生成顺序号上加一
                        }

                        //写入操作
                        File.AppendAllLines(this.Path, new List<string>() { result.ToString() });
                    }
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }

                    //写入操作
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
            // The returned value equals the line just written to the file.
            return result;
        }
    }
}
