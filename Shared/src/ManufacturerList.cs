/*
 * Registry holding one instance of every manufacturer profile, created in a fixed order by the
 * constructor; Instance lazily builds a single shared registry under a lock.
 */
namespace Shared
{
	using System.Collections.Generic;

	/****************************************/
	/*Manufacturer information descriptions *
	/****************************************/
	public class ManufacturerList
	{
		private static ManufacturerList instance;

		public static ManufacturerList Instance
		{
			get
			{
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new ManufacturerList();
					}
					return instance;
				}
			}
		}

		private static readonly object padlock = new object();

		public List<Manufacturer> list;

		/// <summary>
		/// Adds 16 profiles; because the constructor is public, each new ManufacturerList builds
		/// its own separate set of profile objects rather than reusing those behind Instance.
		/// </summary>
		public ManufacturerList()
		{
			list = new List<Manufacturer>();

			// Insertion order is the list order, so any index-based or first-match search sees
			// Talrotor first and NORLEFEN last.
			Man_Talrotor L = new Man_Talrotor();
			list.Add(L);

			Man_DEMO D = new Man_DEMO();
			list.Add(D);

			Man_Norberia W = new Man_Norberia();
			list.Add(W);

			Man_Allevik P = new Man_Allevik();
			list.Add(P);

			Man_GardeZa A = new Man_GardeZa();
			list.Add(A);

			Man_SOLNEREX H = new Man_SOLNEREX();
			list.Add(H);

			Man_ZalriRio T = new Man_ZalriRio();
			list.Add(T);

			Man_MellaLor X = new Man_MellaLor();
			list.Add(X);

			Man_Wellavan E = new Man_Wellavan();
			list.Add(E);

			Man_SelvivanAudio R = new Man_SelvivanAudio();
			list.Add(R);

			Man_BrilaTo M = new Man_BrilaTo();
			list.Add(M);

			Man_Telretor El = new Man_Telretor();
			list.Add(El);

			Man_DRASAVIK U = new Man_DRASAVIK();
			list.Add(U);

			Man_AutoInit Ai = new Man_AutoInit();
			list.Add(Ai);

			Man_WizardPercept Wi = new Man_WizardPercept();
			list.Add(Wi);

			Man_NORLEFEN Norlefen = new Man_NORLEFEN();
			list.Add(Norlefen);
		}
	}
}
