/*
 * Plain holder for a download folder entry: name, path, icon URI and database id.
 */
using System;
using System.IO;
using Android.Content;

namespace TorroVel
{
    public class DownDir
    {
        public string Nome { get; set; }

        public string Path { get; set; }

        public Uri IconUri { get; set; }

        public string IdDb { get; set; }

        public DownDir() 
        {
        }
    }
}
