/*
 * Declares the playback commands for video player controls. Each takes an array of IVideoActiveX,
 * and all but three return bool. Most commands come in two overloads. One overload also takes a
 * shared-memory name, an area or process number and a Mutex. The other drops those three arguments
 * and keeps only the screen number and, on forward and seek commands, the SD stream and
 * destination type. Callers choose the overload by whether they have a shared-memory area to pass.
 * Only StartRecoveryPlay has a single form, and it is the shared-memory one.
 */
using System;
using System.Threading;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 再生コマンド (共有メモリ版と通常版)
    /// </summary>
    public interface IPlay
    {
        /// <summary>
        /// st2 defaults to false, so a caller that omits it makes the same call as one passing
        /// false.
        /// </summary>
        bool StartPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType, bool st2 = false);
        bool StartPlay(IVideoActiveX[] activeX, int screenNumber);
        bool BackPlay(IVideoActiveX[] activeX, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber);
        bool BackPlay(IVideoActiveX[] activeX, int screenNumber);
        /// <summary>
        /// This shared-memory overload takes procNo where the other shared-memory overloads take
        /// areaNo, and both StopPlay forms also take the network error status.
        /// </summary>
        bool StopPlay(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus, SharedMemoryName shareMemName, int procNo, Mutex memMutex, int screenNumber);
        bool StopPlay(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus, int screenNumber);
        bool Pause(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex);
        bool Pause(IVideoActiveX[] activeX, int screenNumber);
        bool FastPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType);
        bool FastPlay(IVideoActiveX[] activeX, int screenNumber, int sdStream, int sdDstType);
        bool BackFastPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex);
        bool BackFastPlay(IVideoActiveX[] activeX, int screenNumber);
        bool FramePlay(IVideoActiveX[] activeX, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber);
        bool FramePlay(IVideoActiveX[] activeX, int screenNumber);
        bool BackFramePlay(IVideoActiveX[] activeX, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber);
        bool BackFramePlay(IVideoActiveX[] activeX, int screenNumber);
        bool Skip(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex);
        bool Skip(IVideoActiveX[] activeX, int screenNumber);
        bool BackSkip(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex);
        bool BackSkip(IVideoActiveX[] activeX, int screenNumber);
        /// <summary>
        /// Unlike StartPlay and GoToDate, the shared-memory Jump and BackJump give st2 no default,
        /// so every caller must pass it.
        /// </summary>
        bool Jump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber, int sdStream, int sdDstType, bool st2);
        bool Jump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, int screenNumber, int sdStream, int sdDstType);
        bool BackJump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber, int sdStream, int sdDstType, bool st2);
        bool BackJump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, int screenNumber, int sdStream, int sdDstType);
        /// <summary>
        /// sdSearch uses SdSearchStatus, where Quit is 0 and Normal is 1.
        /// </summary>
        bool GoToDate(IVideoActiveX[] activeX, AsDateTime asDateTime, SdSearchStatus sdSearch, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType, bool st2 = false);
        bool GoToDate(IVideoActiveX[] activeX, AsDateTime asDateTime, SdSearchStatus sdSearch, int screenNumber, int sdStream, int sdDstType);
        bool GoToLast(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex);
        bool GoToLast(IVideoActiveX[] activeX, int screenNumber);
        /// <summary>
        /// SkipBlackImage returns nothing and takes no screen number, so it gives the caller no
        /// success flag.
        /// </summary>
        void SkipBlackImage(IVideoActiveX[] activeX);
        /// <summary>
        /// directStep is a plain int. DirectPlayStep in this namespace names the bounds 1
        /// (NEXT_SKIP) and 7 (PREV_SKIP).
        /// </summary>
        bool DirectFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType);
        bool DirectFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber, int sdStream, int sdDstType);
        bool DirectBackFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex);
        bool DirectBackFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber);
        /// <summary>
        /// StepUp and StepDown take no arguments at all, so whatever they change must be state held
        /// by the implementing object.
        /// </summary>
        bool StepUp();
        bool StepDown();
        bool StartRecoveryPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, bool st2 = false);
    }
}
