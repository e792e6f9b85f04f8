using System;
using System.Collections.Generic;

namespace TelraDor {
   // The answer to one request under run-through mode: the verdict, the package position
   // (Step of PackageSize), why the mode ended where it did, and the mode instance
   // (Generation) the answer belongs to. ClosedByClient tells that the client closed the
   // package early; NoticeRepeated tells that the ended-notice came on a repeat request.
   public readonly record struct OaxRunThroughDecision(OaxRunThroughVerdict Verdict, int Step, int PackageSize,
      OaxRunThroughEndReason Reason, long Generation, bool ClosedByClient = false, bool NoticeRepeated = false);

   // The readable state of the mode: whether it is on, whose it is, the package position,
   // the package state and whether the client closed the package early.
   public readonly record struct OaxRunThroughStatus(bool IsOn, string SessionId, int Used, int PackageSize,
      OaxRunThroughPackageState PackageState, bool ClosedByClient = false);

   // Run-through mode: one session switches it on with its release levels and a package
   // size. Its requests are counted into the current package until the package is used up
   // or closed; then the package question is asked, and accepting it opens the next package.
   //
   // All state lives under one lock. Every state change raises Changed after the lock is
   // released, so subscribers may read the mode from the handler.
   public sealed class OaxRunThroughMode {
      // Whether the mode is active; nothing else is meaningful while off.
      bool _on;
      string _sessionId;
      OaxReleaseLevel _levels;
      int _packageSize;
      int _used;
      OaxRunThroughPackageState _packageState;
      bool _closedByClient;
      readonly Dictionary<OaxApprovalKind, int> _counts = new();

      // Identifies the current mode instance: bumped on every switch-on, so an answer
      // prepared for an earlier instance is not applied to a newly opened one.
      long _generation;

      // The ended-notice for the session that held the mode when it ended, taken once.
      string _noticeSessionId;
      OaxRunThroughEndReason _noticeReason;
      bool _noticeRepeated;

      readonly object _sync = new();

      // Raised after every state change, outside the lock.
      public event EventHandler Changed;

      // Switches the mode on for a session, with its release levels and package size.
      // Returns false when a mode is already on. The mode starts with an empty package.
      public bool SwitchOn( string sessionId, OaxReleaseLevel levels, int packageSize ) {
         // The holder is later matched by ordinal comparison, so a null or empty id is turned away
         // before any state is touched.
         if( string.IsNullOrEmpty( sessionId ) )
            throw new ArgumentException( "Session id must not be empty.", nameof( sessionId ) );

         // With a size of 0, the first request would already find the package full and get
         // PackageUsedUp, so at least 1 is required.
         if( packageSize < 1 )
            throw new ArgumentOutOfRangeException( nameof( packageSize ) );

         lock( _sync ) {
            if( _on )
               return false;

            _on = true;
            _sessionId = sessionId;
            _levels = levels;
            _packageSize = packageSize;
            // The generation only grows on switch-on. Package answers carrying an older generation
            // are refused by AcceptPackage and DeclinePackage.
            _generation++;

            // A notice that was never taken gives way to the new mode instance.
            _noticeSessionId = null;

            // This clears counts left over from any earlier instance.
            OpenPackage();
         }

         RaiseChanged();
         return true;
      }

      /// <summary>
      /// Returns false when the mode is off; Changed is then not raised.
      /// </summary>
      public bool End( OaxRunThroughEndReason reason ) {
         lock( _sync ) {
            if( !EndLocked( reason ) )
               return false;
         }

         RaiseChanged();
         return true;
      }

      // Ends the mode when the release levels differ from those it was switched on with.
      // Returns false with nothing done when the mode is off or the levels are the same.
      public bool EndIfLevelsDiffer( OaxReleaseLevel levels ) {
         lock( _sync ) {
            if( !_on || levels == _levels )
               return false;

            EndLocked( OaxRunThroughEndReason.LevelsChanged );
         }

         RaiseChanged();
         return true;
      }

      // Ends the mode when it is held by a session other than the given one. Returns
      // false with nothing done when the mode is off or the given session holds it.
      public bool EndUnlessHeldBy( string holderSessionId ) {
         lock( _sync ) {
            if( !_on || string.Equals( _sessionId, holderSessionId, StringComparison.Ordinal ) )
               return false;

            // The ended-notice goes to the previous holder, not to holderSessionId.
            EndLocked( OaxRunThroughEndReason.CouplingEnded );
         }

         RaiseChanged();
         return true;
      }

      // Kinds that are always asked and never counted by the mode.
      public static bool IsAlwaysAsked( OaxApprovalKind kind ) =>
         kind == OaxApprovalKind.ReadColumnStatistics ||
         kind == OaxApprovalKind.ReadAppSource ||
         kind == OaxApprovalKind.MarkCustomApp ||
         kind == OaxApprovalKind.RunThroughPackage;

      // The current state of the mode, read without changing anything.
      public OaxRunThroughStatus Describe() {
         lock( _sync )
            return new OaxRunThroughStatus( _on, _sessionId, _used, _packageSize, _packageState, _closedByClient );
      }

      // The kinds counted so far in the current package, with their counts - a fresh copy per call.
      public IReadOnlyDictionary<OaxApprovalKind, int> PackageCounts() {
         lock( _sync )
            return new Dictionary<OaxApprovalKind, int>( _counts );
      }

      // The whole decision for one request as one locked step.
      public OaxRunThroughDecision Decide( string sessionId, OaxApprovalKind kind, OaxReleaseLevel levels ) {
         OaxRunThroughDecision decision;
         bool raised = false;

         lock( _sync ) {
            long generation = _generation;

            // This comes before notice delivery, so always-asked kinds never take a waiting notice
            // and are never counted.
            if( IsAlwaysAsked( kind ) )
               return new( OaxRunThroughVerdict.NotInMode, 0, 0, OaxRunThroughEndReason.SwitchedOff, generation );

            // A waiting ended-notice for this session is delivered first, and taken.
            if( _noticeSessionId is not null &&
                  string.Equals( _noticeSessionId, sessionId, StringComparison.Ordinal ) ) {
               // A notice can only be waiting while the mode is off, because SwitchOn clears it.
               _noticeSessionId = null;
               return new( OaxRunThroughVerdict.Ended, 0, 0, _noticeReason, generation, NoticeRepeated: _noticeRepeated );
            }

            if( !_on || !string.Equals( _sessionId, sessionId, StringComparison.Ordinal ) )
               return new( OaxRunThroughVerdict.NotInMode, 0, 0, OaxRunThroughEndReason.SwitchedOff, generation );

            // Levels changed since the mode was switched on - end it and say so at once.
            if( levels != _levels ) {
               EndLocked( OaxRunThroughEndReason.LevelsChanged );
               // This decision already carries the Ended verdict, so the notice EndLocked just
               // left is dropped to keep the session from being told twice.
               _noticeSessionId = null;
               raised = true;
               // Ending does not bump the generation, so this is still the instance that ended.
               decision = new( OaxRunThroughVerdict.Ended, 0, 0, OaxRunThroughEndReason.LevelsChanged, generation );
            } else {
               // While the package is awaiting its question or was declined, every request gets
               // the question again and nothing is counted.
               if( _packageState != OaxRunThroughPackageState.Open )
                  decision = new( OaxRunThroughVerdict.AskPackageQuestion, _used, _packageSize,
                     OaxRunThroughEndReason.SwitchedOff, generation, _closedByClient );
               else if( _used >= _packageSize ) {
                  // The package is full and still open, so close it and ask the package question.
                  _packageState = OaxRunThroughPackageState.AwaitingPackageQuestion;
                  raised = true;
                  // The request that found the package full is not counted, so Step equals
                  // PackageSize here, for example 5 of 5.
                  decision = new( OaxRunThroughVerdict.PackageUsedUp, _used, _packageSize,
                     OaxRunThroughEndReason.SwitchedOff, generation, false );
               } else {
                  // The count goes up before the decision is built, so Step starts at 1. The first
                  // request of a size-5 package gives 1 of 5.
                  CountLocked( kind );
                  raised = true;
                  decision = new( OaxRunThroughVerdict.Approve, _used, _packageSize,
                     OaxRunThroughEndReason.SwitchedOff, generation, false );
               }
            }
         }

         if( raised )
            RaiseChanged();
         return decision;
      }

      // Accepts the package question for the given mode instance: opens the next package
      // and counts the request into it. Out parameters carry the new package position and size.
      public bool AcceptPackage( long generation, OaxApprovalKind kind, out int step, out int packageSize ) {
         // These are set before the lock, so both are 0 on every false return.
         step = 0;
         packageSize = 0;

         lock( _sync ) {
            // A stale generation means the mode ended, and perhaps was switched on again, since
            // the question was asked. An open package has no question waiting to be accepted.
            if( !_on || generation != _generation || _packageState == OaxRunThroughPackageState.Open )
               return false;

            OpenPackage();
            // The accepting request is the first of the new package, so step comes out as 1.
            CountLocked( kind );

            step = _used;
            packageSize = _packageSize;
         }

         RaiseChanged();
         return true;
      }

      // Declines the package question for the given mode instance: the mode stays on,
      // but the package is closed as declined.
      public bool DeclinePackage( long generation ) {
         lock( _sync ) {
            if( !_on || generation != _generation )
               return false;

            // Decide keeps answering AskPackageQuestion until a package is accepted or the mode
            // ends.
            _packageState = OaxRunThroughPackageState.Declined;
         }

         RaiseChanged();
         return true;
      }

      // Takes the ended-notice, if there is one for that session.
      public bool TryTakeNotice( string sessionId, out OaxRunThroughEndReason reason )
         => TryTakeNotice( sessionId, accept: null, out reason, out _ );

      // accept decides whether the notice is taken; returning false leaves it in place.
      // repeated reports whether the notice was kept for a repeat request.
      public bool TryTakeNotice( string sessionId, Func<OaxRunThroughEndReason, bool> accept,
            out OaxRunThroughEndReason reason, out bool repeated ) {
         lock( _sync ) {
            // Both outs are filled before the checks, so on false they hold whatever the last
            // notice left behind.
            reason = _noticeReason;
            repeated = _noticeRepeated;
            if( _noticeSessionId is null || !string.Equals( _noticeSessionId, sessionId, StringComparison.Ordinal ) )
               return false;
            // accept runs inside the lock.
            if( accept is not null && !accept( _noticeReason ) )
               return false;
            _noticeSessionId = null;
            return true;
         }
      }

      // Marks a waiting notice for that session as repeated.
      public void KeepNoticeForRepeat( string sessionId ) {
         lock( _sync ) {
            // This does nothing when no notice waits for that session. The flag is reset when the
            // next notice is set.
            if( _noticeSessionId is not null && string.Equals( _noticeSessionId, sessionId, StringComparison.Ordinal ) )
               _noticeRepeated = true;
         }
      }

      // The client closes its open package, so the next request gets the package question.
      // NotInMode when the mode is off or held by another session; AlreadyClosed when the
      // package is not open.
      public OaxRunThroughCloseResult ClosePackage( string sessionId ) {
         lock( _sync ) {
            if( !_on || !string.Equals( _sessionId, sessionId, StringComparison.Ordinal ) )
               return OaxRunThroughCloseResult.NotInMode;

            // A declined package also counts as not open.
            if( _packageState != OaxRunThroughPackageState.Open )
               return OaxRunThroughCloseResult.AlreadyClosed;

            _packageState = OaxRunThroughPackageState.AwaitingPackageQuestion;
            // Closed early: fewer requests counted than the package size.
            _closedByClient = _used < _packageSize;
         }

         RaiseChanged();
         return OaxRunThroughCloseResult.Closed;
      }

      // Opens the next package: the counting starts over.
      void OpenPackage() {
         // Callers hold the lock.
         _used = 0;
         _counts.Clear();
         _packageState = OaxRunThroughPackageState.Open;
         _closedByClient = false;
      }

      void CountLocked( OaxApprovalKind kind ) {
         _used++;
         // There is no check against _packageSize here; callers decide whether the package has
         // room.
         _counts[kind] = _counts.TryGetValue( kind, out int count ) ? count + 1 : 1;
      }

      // Ends the mode when it is on (under the lock): the holding session gets the
      // ended-notice and the mode's settings are discarded.
      bool EndLocked( OaxRunThroughEndReason reason ) {
         if( !_on )
            return false;

         // The session holding the mode is the only one that can take the notice.
         _noticeSessionId = _sessionId;
         _noticeReason = reason;
         _noticeRepeated = false;
         _on = false;
         _sessionId = null;
         _levels = OaxReleaseLevel.None;
         _packageSize = 0;
         // This resets the package, so an off mode reports 0 used and an open, empty package.
         OpenPackage();
         return true;
      }

      /// <summary>
      /// A handler's exception reaches the caller after the state has already changed.
      /// </summary>
      void RaiseChanged() => Changed?.Invoke( this, EventArgs.Empty );
   }
}
