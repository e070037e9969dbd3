/*
 * A CodedException subclass with no members of its own; each of its five constructors passes its
 * message, inner exception and error kind straight to the matching base constructor.
 */
using System;
using App.Protocol;

namespace App.Settings
{
    public class ArchiveException : CodedException
    {
        public ArchiveException() : base() { }
        public ArchiveException(string message) : base(message) { }
        public ArchiveException(string message, Exception inner) : base(message, inner) { }
        public ArchiveException(string message, CodedException.ErrorKind kind) : base(message, kind) { }
        public ArchiveException(string message, Exception inner, CodedException.ErrorKind kind) : base(message, inner, kind) { }
    }
}
