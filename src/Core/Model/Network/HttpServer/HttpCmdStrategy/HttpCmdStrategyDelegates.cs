/*
 * HTTP command callbacks: OnHttpStarting returns a bool, OnHttpOk takes a cache flag that defaults
 * to false, and OnHttpError receives the exception.
 */
using System;

namespace Assets.Core.Model.Network.HttpServer.HttpCmdStrategy
{
    public delegate void OnHttpOk(bool fromCommandCache = false);

    public delegate void OnHttpError(Exception e);

    public delegate bool OnHttpStarting();

    public delegate void OnHttpFinished();
}
