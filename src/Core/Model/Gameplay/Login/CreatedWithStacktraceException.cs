/*
 * An exception that records Environment.StackTrace when it is constructed and returns that as
 * StackTrace. The trace therefore exists even if the exception is never thrown, and it shows where
 * the exception was created. MustBeLogged stays false unless a constructor is passed true.
 */
using System;

namespace Assets.Core.Model.Gameplay.Login
{
	public class CreatedWithStacktraceException : Exception
	{
		private readonly string _stackTrace;

		public CreatedWithStacktraceException()
		{
			_stackTrace = Environment.StackTrace;
		}

		public CreatedWithStacktraceException(string message, bool mustBeLogged = false) : base(message)
		{
			_stackTrace = Environment.StackTrace;
			MustBeLogged = mustBeLogged;
		}

		public CreatedWithStacktraceException(string message, Exception innerException, bool mustBeLogged = false) : base(message, innerException)
		{
			_stackTrace = Environment.StackTrace;
			MustBeLogged = mustBeLogged;
		}

		public bool MustBeLogged
		{
			get; private set;
		}

		public override string StackTrace
		{
			get { return _stackTrace; }
		}
	}
}
