using System;
using CommonDefLibrary;
using System.IO;
using static Shared.LogManager;

namespace Shared
{
	/// <summary>
	/// classe che mette insieme la disponibilità dei vari block percept
	/// </summary>
	public class AvailablePerceptBlockClass
	{
		public bool bAvailableInput;
		public bool bAvailableOutput;
		public bool bAdvancedInput;
		public bool bAdvancedOutput;
		public bool bHasPhEQ_onSimple;
		public bool bHasXoverIn;
		public AvailablePerceptBlockClass()
		{
			SetNotAvailable();
		}

		/// <summary>
		/// copia interna di due blocchi percept
		/// </summary>
		/// <param name="src"></param>
		public void Copy(AvailablePerceptBlockClass src)
		{
			bAvailableInput = src.bAvailableInput;
			bAvailableOutput = src.bAvailableOutput;
			bAdvancedInput = src.bAdvancedInput;
			bAdvancedOutput = src.bAdvancedOutput;
			bHasPhEQ_onSimple = src.bHasPhEQ_onSimple;
			bHasXoverIn = src.bHasXoverIn;
		}

		/// <summary>
		/// scrive in file binario
		/// </summary>
		/// <param name="bw"></param>
		public void SaveInFile(BinaryWriter bw)
		{
			int val = 0;
			if (bAvailableInput)
				val += 1;
			if (bAvailableOutput)
				val += 2;
			if (bAdvancedInput)
				val += 4;
			if (bAdvancedOutput)
				val += 8;
			if (bHasPhEQ_onSimple)
				val += 16;
			if (bHasXoverIn)
				val += 32;
			bw.Write(val);
		}

		/// <summary>
		/// carica da file binario
		/// </summary>
		/// <param name="br"></param>
		/// <param name="rev">revisione del file</param>
		public void LoadFromFile(BinaryReader br, int rev)
		{
			int val = br.ReadInt32();
			//se la revisione del file è almeno WIZARDATMOS allora i flag addizionali su PhEq HT e XOver HT erano già implementati quindi posso usare la maschera
			if (rev >= RevChange.WIZARDATMOS)
			{
				bAvailableInput = (val & 0b00000001) == 0b00000001;
				bAvailableOutput = ((val >> 1) & 0b00000001) == 0b00000001;
				bAdvancedInput = ((val >> 2) & 0b00000001) == 0b00000001;
				bAdvancedOutput = ((val >> 3) & 0b00000001) == 0b00000001;
				bHasPhEQ_onSimple = ((val >> 4) & 0b00000001) == 0b00000001;
				bHasXoverIn = ((val >> 5) & 0b00000001) == 0b00000001;
			}
			else
			{
				SetNotAvailable();
				switch (val)
				{
					case 0:
						SetNotAvailable();
						break;
					case 1:
						bAvailableInput = true;
						break;
					case 2:
						bAvailableOutput = true;
						break;
					case 33:
						SetAdvInput(false);
						break;
					case 66:
						SetAdvOutput(false);
						break;
					case 99:
						SetAdvOutput(false);
						bAvailableInput = true;
						bAdvancedInput = true;
						break;
				}
			}
		}
		/// <summary>
		/// ritorna true se ad un blocco è associato anche accesso ad opzioni avanzate
		/// </summary>
		public bool HasAdvanced
		{
			get
			{
				return bAdvancedInput || bAdvancedOutput;
			}
		}
		/// <summary>
		/// ritorna true se almeno in o out è disponibile
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return bAvailableInput || bAvailableOutput;
			}
		}

		/// <summary>
		/// setta false per input, output e opzioni avanzate
		/// </summary>
		public void SetNotAvailable()
		{
			bAvailableInput = false;
			bAvailableOutput = false;
			bAdvancedInput = false;
			bAdvancedOutput = false;
			bHasPhEQ_onSimple = false;
			bHasXoverIn = false;
		}

		/// <summary>
		/// Imposta solo l'input percept con opzioni avanzate
		/// </summary>
		/// <param name="bHTFeatures">imposta l'abilitazione delle feature ai canali</param>
		public void SetAdvInput(bool bHTFeatures = true)
		{
			bAvailableInput = true;
			bAvailableOutput = false;
			bAdvancedInput = true;
			bAdvancedOutput = false;
			bHasPhEQ_onSimple = bHTFeatures;
			bHasXoverIn = bHTFeatures;
		}
		/// <summary>
		/// Imposta solo l'output percept con opzioni avanzate
		/// </summary>
		/// <param name="bHTFeatures">imposta l'abilitazione delle feature ai canali</param>
		public void SetAdvOutput(bool bHTFeatures = true)
		{
			bAvailableInput = false;
			bAvailableOutput = true;
			bAdvancedInput = false;
			bAdvancedOutput = true;
			bHasPhEQ_onSimple = bHTFeatures;
			bHasXoverIn = bHTFeatures;
		}

		/// <summary>
		/// confronta due classi del percept block
		/// </summary>
		/// <param name="src"></param>
		/// <param name="errstr"></param>
		/// <returns></returns>
		public bool DataCompare(AvailablePerceptBlockClass src, ref String errstr)
		{
			if (bAvailableInput != src.bAvailableInput)
			{
				errstr = errstr + "AvailablePerceptBlockClass: " + MemberInfoGetting.GetMemberName(() => bAvailableInput);
				return false;
			}
			if (bAvailableOutput != src.bAvailableOutput)
			{
				errstr = errstr + "AvailablePerceptBlockClass: " + MemberInfoGetting.GetMemberName(() => bAvailableOutput);
				return false;
			}
			if (bAdvancedInput != src.bAdvancedInput)
			{
				errstr = errstr + "AvailablePerceptBlockClass: " + MemberInfoGetting.GetMemberName(() => bAdvancedInput);
				return false;
			}
			if (bAdvancedOutput != src.bAdvancedOutput)
			{
				errstr = errstr + "AvailablePerceptBlockClass: " + MemberInfoGetting.GetMemberName(() => bAdvancedOutput);
				return false;
			}
			if (bHasPhEQ_onSimple != src.bHasPhEQ_onSimple)
			{
				errstr = errstr + "AvailablePerceptBlockClass: " + MemberInfoGetting.GetMemberName(() => bHasPhEQ_onSimple);
				return false;
			}
			if (bHasXoverIn != src.bHasXoverIn)
			{
				errstr = errstr + "AvailablePerceptBlockClass: " + MemberInfoGetting.GetMemberName(() => bHasXoverIn);
				return false;
			}
			return true;

		}
	}
}
