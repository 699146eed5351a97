/*
 * Reports a project lock that could not be taken and carries the LockFile, so callers can read its
 * user, host and process. Instances come only from Get, which rejects a null or still-held lock,
 * uses the lock's text as the message and keeps its LockException as the inner exception when one
 * is present.
 */
using System;
using Brimeto.Rw.GedoScan2.IO.Project;

namespace Brimeto.Rw.GedoScan2.IO.Exceptions {
    [Serializable]
    public sealed class LockAcquisitionException : ApplicationException {
        public static LockAcquisitionException Get(LockFile failedLock) {
            if (failedLock == null) {
                throw new ArgumentNullException(nameof(failedLock));
            }
            if (failedLock.HasLock) {
                throw new ArgumentException("lock file has lock, why throw?", nameof(failedLock));
            }
            String message = failedLock.ToString();
            if (failedLock.LockException != null) {
                return new LockAcquisitionException(message, failedLock, failedLock.LockException);
            }
            return new LockAcquisitionException(message, failedLock);
        }

        private LockAcquisitionException(String message, LockFile failedLock) : base(message) {
            this.FailedLock = failedLock;
        }

        private LockAcquisitionException(String message, LockFile failedLock, Exception innerException) : base(message,
            innerException) {
            this.FailedLock = failedLock;
        }

        public LockFile FailedLock { get; }
        public String UserName => this.FailedLock?.UserName;
        public String HostName => this.FailedLock?.HostName;
        /// <summary>
        /// FailedLock is never null here, because the constructors are private and Get rejects
        /// null, so no null check is needed.
        /// </summary>
        public Int32 ProcessID => this.FailedLock.ProcessID;
    }
}
