using System;
using App;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		/// <summary>
		/// One tick of the account's automation: runs the routines that the account's mode and
		/// task flags select, then moves toward the target that they set (MoveTowardTarget). The AI
		/// thread calls it while IsAIEnabled.
		/// </summary>
		public void RunSelectedRoutines()
		{
			if (this.Myself.IsTrungAc)
			{
				this.RunEventQuest();
			}
			if (this.Myself.IsLuyenKim)
			{
				this.ProcessLuyenKim();
			}
			if (this.Myself.IsXayDung)
			{
				this.RunConstructionCycle();
			}
			if (this.Myself.IsCheDo)
			{
				this.ProcessCraftingQuest();
			}
			if (this.Myself.isBonHoa || this.Myself.isThuHoach)
			{
				this.PollinateFlowers();
			}
			if (this.Myself.IsLongMove || this.Myself.MoveLongTrigger)
			{
				this.ProcessLongMove();
				this.ContinueLongMove();
			}
			if (this.Settings.AIMode != BotBase.AIMode2.DANHQUANHDIEM)
			{
				this.MoveTowardTarget();
				return;
			}
			// Hunting around the spot: sell and return to town when needed, travel back to the
			// spot's map when away from it (not while a move or a sale is on), and play the skills
			// on the current target while the skill option is on: each one queued is cast once.
			this.HandleAutoSell();
			this.CheckReturnToCity(false);
			int spotMapID = (this.Settings.MapID >= 0) ? this.Settings.MapID : this.Myself.SavedMapID;
			if (spotMapID >= 0 && spotMapID != this.Myself.MapID && !this.Myself.IsLongMove && !this.Myself.MoveLongTrigger && !this.Myself.isBanDoChoNPC && this.Myself.sellItemFlag == 0)
			{
				this.StartLongMoveTo();
			}
			Monster target = this.Myself.CurrentTarget;
			if (this.Settings.cboxSkillOnOff && target != null)
			{
				foreach (SkillEntry skill in this.Settings.SkillPlayList.ToArray())
				{
					this.UseSkill(skill, target.ID);
				}
			}
			foreach (BufferedSkill skill in this.MySkills.SkillBuffer.ToArray())
			{
				this.AttackTarget(skill.TargetID, skill.SkillID, skill.PosX, skill.PosY, skill.Packet, skill.isBuff);
				this.MySkills.SkillBuffer.Remove(skill);
			}
			this.MoveTowardTarget();
		}
	}
}
