namespace com.fenbenix.td.entities.enemies
{
	/// <summary>
	/// Something that lives until it is killed.
	/// </summary>
	public interface IKillable
	{
		bool isAlive { get; }

		void Die();
	}
}
