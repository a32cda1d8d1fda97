using App;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		/// <summary>
		/// The TryAcquireCooldown key that spaces the moves of MoveTowardTarget.
		/// </summary>
		private const int MoveCooldown = 7;

		/// <summary>
		/// While the status is GOGOGO, moves toward Myself.TargetX/TargetY, at most once a second
		/// and not while a walk or an action is under way or a scene loads. A target on this map
		/// (TargetMapID -1 or this map) is flashed to when MoveFlashPos says so, else walked to,
		/// until within 2 tiles; one on TargetMapID is moved to across maps when MoveAcrossMap or
		/// UseAutoMove says so, except while MoveLongTrigger, whose routines take their own hops.
		/// Ending the move is left to the routine that set it.
		/// </summary>
		private void MoveTowardTarget()
		{
			int x = (int)this.Myself.TargetX, y = (int)this.Myself.TargetY, map = this.Myself.TargetMapID;
			bool here = map < 0 || map == this.Myself.MapID;
			bool due = here ? GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, x, y) > 2 : (this.Myself.MoveAcrossMap || this.Myself.UseAutoMove) && !this.Myself.MoveLongTrigger;
			if (this.Myself.Status != BotBase.PlayerStatus.GOGOGO || !due || this.Myself.ActionStatus == 2 || this.Myself.ActionStatus == 5 || !this.IsSceneReady() || !this.TryAcquireCooldown(MoveCooldown, 1000))
			{
				return;
			}
			if (!here)
			{
				this.MoveToCoordinateAcrossMap(x, y, map);
			}
			else if (this.Myself.MoveFlashPos)
			{
				this.MoveToPoint(x, y, false);
			}
			else
			{
				this.MoveTo(x, y);
			}
		}
	}
}
