/*
 * Exposes static entry points that copy managed arrays into unmanaged buffers, pass them to
 * routines on SpecialModuleDSPComponent, and copy the results back. Each array wrapper follows the
 * same path: it computes a byte size, gets a pointer from kw, copies the needed elements in, and
 * calls the routine. It then copies back only the arrays the routine may change, and passes every
 * pointer to kv before returning, so callers only ever handle ordinary arrays. The guarded
 * wrappers do nothing, or return 0, for null arrays, zero lengths or lengths beyond the array. The
 * remaining methods forward scalars, or create, drive, poll and dispose the processing-chain,
 * percept and FIR-design objects whose handles the other methods take.
 */
using System;
using System.Runtime.CompilerServices;
using DSPComponent.ProcessingChain;
using DSPComponent.PerceptProcessing;
using DSPComponent.DesignFIRProcessing;
using CommonDefLibrary;

namespace DSPComponent
{
	// Wrapper class for DSPComponent functions
	public sealed class DSPWrapper : IDisposable
	{
		/// <summary>
		/// The class has no fields and every wrapper is static, so an instance exists only to be
		/// disposed.
		/// </summary>
		public DSPWrapper()
		{
		}

		// Function wrappers for array sorting
		public static unsafe void SortAscend_32s_Wrapper(int[] _vect, int _len)
		{
			if (_vect != null && _len != 0 && _len <= _vect.Length)
			{
				int byteCount;
				// 1073741823 is the largest count whose size at 4 bytes per element fits in 32
				// unsigned bits (1073741823 * 4 = 4294967292). Larger counts, and negative ones
				// that wrap to large unsigned values, give -1, which reaches kw as uint.MaxValue.
				// For _len = 10 the request is 40 bytes.
				if ((uint)_len <= 1073741823u)
				{
					byteCount = _len * 4;
				}
				else
				{
					byteCount = -1;
				}
				int* buffer = (int*)SpecialModuleDSPComponent.kw((uint)byteCount);
				for (int i = 0; i < _len; i++)
				{
					buffer[i] = _vect[i];
				}
				// ht works on the unmanaged copy, so any change it makes reaches _vect only
				// through the copy-back loop below.
				SpecialModuleDSPComponent.ht(buffer, _len);
				// The copy-back must come before kv is called on the buffer, because after that
				// the values are no longer read from it.
				for (int i = 0; i < _len; i++)
				{
					_vect[i] = buffer[i];
				}
				if (buffer != null)
				{
					SpecialModuleDSPComponent.kv(buffer);
				}
			}
		}

		/// <summary>
		/// Same round trip as the signed version, but on 32-bit unsigned values through hu.
		/// </summary>
		public static unsafe void SortAscend_32u_Wrapper(uint[] _vect, int _len)
		{
			if (_vect != null && _len != 0 && _len <= _vect.Length)
			{
				int byteCount;
				if ((uint)_len <= 1073741823u)
				{
					byteCount = _len * 4;
				}
				else
				{
					byteCount = -1;
				}
				uint* buffer = (uint*)SpecialModuleDSPComponent.kw((uint)byteCount);
				for (int i = 0; i < _len; i++)
				{
					buffer[i] = _vect[i];
				}
				SpecialModuleDSPComponent.hu(buffer, _len);
				for (int i = 0; i < _len; i++)
				{
					_vect[i] = buffer[i];
				}
				if (buffer != null)
				{
					SpecialModuleDSPComponent.kv(buffer);
				}
			}
		}

		/// <summary>
		/// Elements are 8 bytes here, so the limit drops to 536870911 (536870911 * 8 = 4294967288),
		/// and _len = 10 requests 80 bytes. The values go through hw.
		/// </summary>
		public static unsafe void SortAscend_64u_Wrapper(ulong[] _vect, int _len)
		{
			if (_vect != null && _len != 0 && _len <= _vect.Length)
			{
				int byteCount;
				if ((uint)_len <= 536870911u)
				{
					byteCount = _len * 8;
				}
				else
				{
					byteCount = -1;
				}
				ulong* buffer = (ulong*)SpecialModuleDSPComponent.kw((uint)byteCount);
				for (int i = 0; i < _len; i++)
				{
					buffer[i] = _vect[i];
				}
				SpecialModuleDSPComponent.hw(buffer, _len);
				for (int i = 0; i < _len; i++)
				{
					_vect[i] = buffer[i];
				}
				if (buffer != null)
				{
					SpecialModuleDSPComponent.kv(buffer);
				}
			}
		}

		/// <summary>
		/// Doubles use the same 8-byte limit as the 64-bit integer version and go through hv.
		/// </summary>
		public static unsafe void SortAscend_64f_Wrapper(double[] _vect, int _len)
		{
			if (_vect != null && _len != 0 && _len <= _vect.Length)
			{
				int byteCount;
				if ((uint)_len <= 536870911u)
				{
					byteCount = _len * 8;
				}
				else
				{
					byteCount = -1;
				}
				double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
				for (int i = 0; i < _len; i++)
				{
					buffer[i] = _vect[i];
				}
				SpecialModuleDSPComponent.hv(buffer, _len);
				for (int i = 0; i < _len; i++)
				{
					_vect[i] = buffer[i];
				}
				if (buffer != null)
				{
					SpecialModuleDSPComponent.kv(buffer);
				}
			}
		}

		// Function wrappers for sum of vectors
		public static unsafe int SumVect_Wrapper(char[] _vect, int _len)
		{
			// Each char widens to its UTF-16 code value as an int, so { 'A', 'B' } reaches hx as
			// 65 and 66. A 0 returned by the three guards cannot be told apart from a 0 that hx
			// produces.
			if (_vect == null)
			{
				return 0;
			}
			if (_len == 0)
			{
				return 0;
			}
			if (_len > _vect.Length)
			{
				return 0;
			}
			int byteCount;
			if ((uint)_len <= 1073741823u)
			{
				byteCount = _len * 4;
			}
			else
			{
				byteCount = -1;
			}
			int* buffer = (int*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			int result = SpecialModuleDSPComponent.hx(buffer, _len);
			if (buffer != null)
			{
				SpecialModuleDSPComponent.kv(buffer);
			}
			return result;
		}

		/// <summary>
		/// Bytes widen to ints in the range 0 to 255 before reaching hx. The guards and the
		/// 4-byte-per-element buffer are the same as in the char overload.
		/// </summary>
		public static unsafe int SumVect_Wrapper(byte[] _vect, int _len)
		{
			if (_vect == null)
			{
				return 0;
			}
			if (_len == 0)
			{
				return 0;
			}
			if (_len > _vect.Length)
			{
				return 0;
			}
			int byteCount;
			if ((uint)_len <= 1073741823u)
			{
				byteCount = _len * 4;
			}
			else
			{
				byteCount = -1;
			}
			int* buffer = (int*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			int result = SpecialModuleDSPComponent.hx(buffer, _len);
			if (buffer != null)
			{
				SpecialModuleDSPComponent.kv(buffer);
			}
			return result;
		}

		public static unsafe int SumVect_Wrapper(bool[] _vect, int _len)
		{
			bool flag = true;
			if (_vect == null)
			{
				return 0;
			}
			if (_len == 0)
			{
				return 0;
			}
			if (_len > _vect.Length)
			{
				return 0;
			}
			int byteCount;
			if ((uint)_len <= 1073741823u)
			{
				byteCount = _len * 4;
			}
			else
			{
				byteCount = -1;
			}
			int* buffer = (int*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				// true becomes 1 and false becomes 0, so { true, false, true } reaches hx as 1, 0,
				// 1.
				buffer[i] = _vect[i] == flag ? 1 : 0;
			}
			int result = SpecialModuleDSPComponent.hx(buffer, _len);
			if (buffer != null)
			{
				SpecialModuleDSPComponent.kv(buffer);
			}
			return result;
		}

		/// <summary>
		/// Copies the ints unchanged; the other SumVect overloads convert their input to this same
		/// int layout before calling hx.
		/// </summary>
		public static unsafe int SumVect_Wrapper(int[] _vect, int _len)
		{
			if (_vect == null)
			{
				return 0;
			}
			if (_len == 0)
			{
				return 0;
			}
			if (_len > _vect.Length)
			{
				return 0;
			}
			int byteCount;
			if ((uint)_len <= 1073741823u)
			{
				byteCount = _len * 4;
			}
			else
			{
				byteCount = -1;
			}
			int* buffer = (int*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			int result = SpecialModuleDSPComponent.hx(buffer, _len);
			if (buffer != null)
			{
				SpecialModuleDSPComponent.kv(buffer);
			}
			return result;
		}

		/// <summary>
		/// Returns the double that hy produces for the first _len values. It returns 0.0 when the
		/// array is null, _len is 0 or _len exceeds the array, and it never writes to the caller's
		/// array.
		/// </summary>
		public static unsafe double GetMagNormalization_Wrapper(double[] _vect, int _len)
		{
			if (_vect == null)
			{
				return 0.0;
			}
			if (_len == 0)
			{
				return 0.0;
			}
			if (_len > _vect.Length)
			{
				return 0.0;
			}
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			double result = SpecialModuleDSPComponent.hy(buffer, _len);
			if (buffer != null)
			{
				SpecialModuleDSPComponent.kv(buffer);
			}
			return result;
		}

		// Function wrappers for math
		public static unsafe void Add_64f_I_Wrapper(double[] _pSrc, double[] _pSrcDst, int _len)
		{
			// ippsAdd_64f_I from Intel IPP adds each src element into srcDst in place, so only
			// _pSrcDst is copied back and _pSrc keeps its values. For example, {1, 2} added into
			// {10, 20} gives {11, 22}. Both arrays need at least _len elements.
			if (_pSrc != null && _pSrcDst != null && _len != 0)
			{
				int srcByteCount;
				if ((uint)_len <= 536870911u)
				{
					srcByteCount = _len * 8;
				}
				else
				{
					srcByteCount = -1;
				}
				double* src = (double*)SpecialModuleDSPComponent.kw((uint)srcByteCount);
				int srcDstByteCount;
				if ((uint)_len <= 536870911u)
				{
					srcDstByteCount = _len * 8;
				}
				else
				{
					srcDstByteCount = -1;
				}
				double* srcDst = (double*)SpecialModuleDSPComponent.kw((uint)srcDstByteCount);
				for (int i = 0; i < _len; i++)
				{
					src[i] = _pSrc[i];
					srcDst[i] = _pSrcDst[i];
				}
				SpecialModuleDSPComponent.ippsAdd_64f_I(src, srcDst, _len);
				for (int i = 0; i < _len; i++)
				{
					_pSrcDst[i] = srcDst[i];
				}
				// Both buffers are handed to kv on every path through this block, including when
				// the add changed nothing.
				SpecialModuleDSPComponent.kv(src);
				SpecialModuleDSPComponent.kv(srcDst);
			}
		}

		/// <summary>
		/// ippsMulC_64f_I multiplies every element by _val in place; with _val = 0.5, {4, 6}
		/// becomes {2, 3}.
		/// </summary>
		public static unsafe void MulC_64f_I_Wrapper(double _val, double[] _pSrcDst, int _len)
		{
			if (_pSrcDst != null && _len != 0)
			{
				int byteCount;
				if ((uint)_len <= 536870911u)
				{
					byteCount = _len * 8;
				}
				else
				{
					byteCount = -1;
				}
				double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
				for (int i = 0; i < _len; i++)
				{
					buffer[i] = _pSrcDst[i];
				}
				SpecialModuleDSPComponent.ippsMulC_64f_I(_val, buffer, _len);
				for (int i = 0; i < _len; i++)
				{
					_pSrcDst[i] = buffer[i];
				}
				SpecialModuleDSPComponent.kv(buffer);
			}
		}

		/// <summary>
		/// ippsMulC_64f writes _pSrc times _val into dst, replacing whatever _pSrcDst held, so the
		/// values copied in from _pSrcDst do not affect the result. Source {1, 2} with _val 3 gives
		/// {3, 6}.
		/// </summary>
		public static unsafe void MulC_64f_Wrapper(double[] _pSrc, double _val, double[] _pSrcDst, int _len)
		{
			if (_pSrc != null && _pSrcDst != null && _len != 0)
			{
				int srcByteCount;
				if ((uint)_len <= 536870911u)
				{
					srcByteCount = _len * 8;
				}
				else
				{
					srcByteCount = -1;
				}
				double* src = (double*)SpecialModuleDSPComponent.kw((uint)srcByteCount);
				int dstByteCount;
				if ((uint)_len <= 536870911u)
				{
					dstByteCount = _len * 8;
				}
				else
				{
					dstByteCount = -1;
				}
				double* dst = (double*)SpecialModuleDSPComponent.kw((uint)dstByteCount);
				for (int i = 0; i < _len; i++)
				{
					src[i] = _pSrc[i];
					dst[i] = _pSrcDst[i];
				}
				SpecialModuleDSPComponent.ippsMulC_64f(src, _val, dst, _len);
				for (int i = 0; i < _len; i++)
				{
					_pSrcDst[i] = dst[i];
				}
				SpecialModuleDSPComponent.kv(src);
				SpecialModuleDSPComponent.kv(dst);
			}
		}

		/// <summary>
		/// src and dst are both sized by _len while fir is sized by _firlen, so _pSrc and _pDst
		/// need _len elements and _pFir needs _firlen. Only the first _len values of dst are copied
		/// to _pDst, whatever the filter length.
		/// </summary>
		public static unsafe void FIR_64f_Wrapper(double[] _pSrc, int _len, double[] _pFir, int _firlen, double[] _pDst)
		{
			if (_pSrc != null && _pDst != null && _pFir != null && _len != 0)
			{
				int srcByteCount;
				if ((uint)_len <= 536870911u)
				{
					srcByteCount = _len * 8;
				}
				else
				{
					srcByteCount = -1;
				}
				double* src = (double*)SpecialModuleDSPComponent.kw((uint)srcByteCount);
				int dstByteCount;
				if ((uint)_len <= 536870911u)
				{
					dstByteCount = _len * 8;
				}
				else
				{
					dstByteCount = -1;
				}
				double* dst = (double*)SpecialModuleDSPComponent.kw((uint)dstByteCount);
				int firByteCount;
				if ((uint)_firlen <= 536870911u)
				{
					firByteCount = _firlen * 8;
				}
				else
				{
					firByteCount = -1;
				}
				double* fir = (double*)SpecialModuleDSPComponent.kw((uint)firByteCount);
				for (int i = 0; i < _len; i++)
				{
					src[i] = _pSrc[i];
				}
				for (int i = 0; i < _firlen; i++)
				{
					fir[i] = _pFir[i];
				}
				SpecialModuleDSPComponent.ia(src, _len, fir, _firlen, dst);
				for (int i = 0; i < _len; i++)
				{
					_pDst[i] = dst[i];
				}
				SpecialModuleDSPComponent.kv(src);
				SpecialModuleDSPComponent.kv(dst);
				SpecialModuleDSPComponent.kv(fir);
			}
		}

		/// <summary>
		/// Forwards _dec to iw and returns its int unchanged.
		/// </summary>
		public static int GetDecFilterLen_Wrapper(int _dec)
		{
			return SpecialModuleDSPComponent.iw(_dec);
		}

		// Function wrappers for DSP
		public static unsafe int HEX2INT_Wrapper(char[] _str, int _len)
		{
			sbyte* buffer = (sbyte*)SpecialModuleDSPComponent.kw((uint)_len);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = (sbyte)_str[i];
			}
			int result = SpecialModuleDSPComponent.ie(buffer, _len);
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		// Function wrappers for signal processing
		public static unsafe int Percept_CheckIR_Wrapper(double[] _vect, int _len)
		{
			// The first _len samples go to jn and come back, so the caller sees any in-place
			// change jn makes as well as the int it returns.
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			int result = SpecialModuleDSPComponent.jn(buffer, _len);
			for (int i = 0; i < _len; i++)
			{
				_vect[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		/// <summary>
		/// Same in-place round trip as Percept_CheckIR_Wrapper, with the frequency band and _SR
		/// passed to jt together with the samples.
		/// </summary>
		public static unsafe int IRIdent_PostFiltering_Wrapper(double[] _vect, int _len, double _freq_low, double _freq_high, int _SR)
		{
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			int result = SpecialModuleDSPComponent.jt(buffer, _len, _freq_low, _freq_high, _SR);
			for (int i = 0; i < _len; i++)
			{
				_vect[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		/// <summary>
		/// Same in-place round trip through jm; the returned int comes straight from jm.
		/// </summary>
		public static unsafe int Percept_NormalizeIR_Wrapper(double[] _vect, int _len)
		{
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _vect[i];
			}
			int result = SpecialModuleDSPComponent.jm(buffer, _len);
			for (int i = 0; i < _len; i++)
			{
				_vect[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		/// <summary>
		/// _FIR goes in and comes back through jg, so jg sees its earlier contents and its new
		/// contents replace them in the caller's array.
		/// </summary>
		public static unsafe int Percept_FirFilter_Wrapper(int _shape, double _freq_low, double _freq_high, int _SR, double[] _FIR, int _len)
		{
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _FIR[i];
			}
			int result = SpecialModuleDSPComponent.jg(_shape, _freq_low, _freq_high, _SR, buffer, _len);
			for (int i = 0; i < _len; i++)
			{
				_FIR[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		public static unsafe int Percept_FirFreqGain_Wrapper(double _gain, int _shape, double _freq_low, double _freq_high, int _SR, double[] _FIR, int _len)
		{
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _FIR[i];
			}
			// Only the corner values that the shape uses reach jj; the others stay 0.0. Shape 2
			// sends _freq_low as the upper value, so _shape 2 with _freq_low 100 gives jj 0 and
			// 100. Shape 1 sends _freq_low as the lower value, shape 3 sends both values, and any
			// other shape sends 0 and 0, so _freq_high matters only for shape 3.
			double freqLow = 0.0;
			double freqHigh = 0.0;
			if (_shape == 2)
			{
				freqHigh = _freq_low;
			}
			else if (_shape == 1)
			{
				freqLow = _freq_low;
			}
			else if (_shape == 3)
			{
				freqLow = _freq_low;
				freqHigh = _freq_high;
			}
			int result = SpecialModuleDSPComponent.jj(_gain, freqLow, freqHigh, _SR, buffer, _len);
			for (int i = 0; i < _len; i++)
			{
				_FIR[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		/// <summary>
		/// Same round trip through jh, with a separate gain and frequency for the low and the high
		/// side.
		/// </summary>
		public static unsafe int Percept_FirFreqShEq_Wrapper(double _gain_low, double _freq_low, double _gain_high, double _freq_high, int _SR, double[] _FIR, int _len)
		{
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _FIR[i];
			}
			int result = SpecialModuleDSPComponent.jh(_gain_low, _freq_low, _gain_high, _freq_high, _SR, buffer, _len);
			for (int i = 0; i < _len; i++)
			{
				_FIR[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		/// <summary>
		/// The lengths come from the arrays themselves, not from parameters. When _firtaps is null,
		/// a null pointer and a length of 0 go to jl in place of FIR data.
		/// </summary>
		public static unsafe void Percept_BlockFilter_Wrapper(double[] _vect, double[] _taps, double[] _firtaps, int _proc)
		{
			int vectLen = _vect.Length;
			int vectByteCount;
			if ((uint)vectLen <= 536870911u)
			{
				vectByteCount = vectLen * 8;
			}
			else
			{
				vectByteCount = -1;
			}
			double* vectBuffer = (double*)SpecialModuleDSPComponent.kw((uint)vectByteCount);
			for (int i = 0; i < vectLen; i++)
			{
				vectBuffer[i] = _vect[i];
			}
			int tapsLen = _taps.Length;
			int tapsByteCount;
			if ((uint)tapsLen <= 536870911u)
			{
				tapsByteCount = tapsLen * 8;
			}
			else
			{
				tapsByteCount = -1;
			}
			double* tapsBuffer = (double*)SpecialModuleDSPComponent.kw((uint)tapsByteCount);
			for (int i = 0; i < tapsLen; i++)
			{
				tapsBuffer[i] = _taps[i];
			}
			int firLen = 0;
			double* firBuffer = null;
			if (_firtaps != null)
			{
				firLen = _firtaps.Length;
				int firByteCount;
				if ((uint)firLen <= 536870911u)
				{
					firByteCount = firLen * 8;
				}
				else
				{
					firByteCount = -1;
				}
				firBuffer = (double*)SpecialModuleDSPComponent.kw((uint)firByteCount);
				for (int i = 0; i < firLen; i++)
				{
					firBuffer[i] = _firtaps[i];
				}
			}
			// The tap count is passed as groups of six. Integer division drops any remainder, so
			// 18 taps give 3 and so do 20. Only _vect is copied back afterwards.
			SpecialModuleDSPComponent.jl(vectBuffer, vectLen, tapsBuffer, tapsLen / 6, firBuffer, firLen, _proc);
			for (int i = 0; i < vectLen; i++)
			{
				_vect[i] = vectBuffer[i];
			}
			SpecialModuleDSPComponent.kv(vectBuffer);
			SpecialModuleDSPComponent.kv(tapsBuffer);
			SpecialModuleDSPComponent.kv(firBuffer);
		}

		/// <summary>
		/// _micfreq and _micmag are copied pairwise for _nmic entries, so both need at least _nmic
		/// elements. Only _ir is written back after jk.
		/// </summary>
		public static unsafe void Percept_MicComp_Wrapper(double[] _micfreq, double[] _micmag, int _nmic, double[] _ir, int _len, int _SR)
		{
			int freqByteCount;
			if ((uint)_nmic <= 536870911u)
			{
				freqByteCount = _nmic * 8;
			}
			else
			{
				freqByteCount = -1;
			}
			double* micFreq = (double*)SpecialModuleDSPComponent.kw((uint)freqByteCount);
			int magByteCount;
			if ((uint)_nmic <= 536870911u)
			{
				magByteCount = _nmic * 8;
			}
			else
			{
				magByteCount = -1;
			}
			double* micMag = (double*)SpecialModuleDSPComponent.kw((uint)magByteCount);
			int irByteCount;
			if ((uint)_len <= 536870911u)
			{
				irByteCount = _len * 8;
			}
			else
			{
				irByteCount = -1;
			}
			double* ir = (double*)SpecialModuleDSPComponent.kw((uint)irByteCount);
			for (int i = 0; i < _nmic; i++)
			{
				micFreq[i] = _micfreq[i];
				micMag[i] = _micmag[i];
			}
			for (int i = 0; i < _len; i++)
			{
				ir[i] = _ir[i];
			}
			SpecialModuleDSPComponent.jk(micFreq, micMag, _nmic, ir, _len, _SR);
			for (int i = 0; i < _len; i++)
			{
				_ir[i] = ir[i];
			}
			SpecialModuleDSPComponent.kv(micFreq);
			SpecialModuleDSPComponent.kv(micMag);
			SpecialModuleDSPComponent.kv(ir);
		}

		/// <summary>
		/// Round trip of _FIR through ji with the mix amount and the delay; the int that ji returns
		/// is passed on unchanged.
		/// </summary>
		public static unsafe int Percept_DryWet_Wrapper(double _drywet, int _delay, double[] _FIR, int _len)
		{
			int byteCount;
			if ((uint)_len <= 536870911u)
			{
				byteCount = _len * 8;
			}
			else
			{
				byteCount = -1;
			}
			double* buffer = (double*)SpecialModuleDSPComponent.kw((uint)byteCount);
			for (int i = 0; i < _len; i++)
			{
				buffer[i] = _FIR[i];
			}
			int result = SpecialModuleDSPComponent.ji(_drywet, _delay, buffer, _len);
			for (int i = 0; i < _len; i++)
			{
				_FIR[i] = buffer[i];
			}
			SpecialModuleDSPComponent.kv(buffer);
			return result;
		}

		/// <summary>
		/// The taps are read as _nSez groups of six floats widened to doubles. For example, _nSez =
		/// 2 copies 12 values into a 96-byte buffer, so _taps needs at least _nSez * 6 elements.
		/// </summary>
		public static unsafe void IIRFilter_Wrapper(double[] _ir, int _len, float[] _taps, int _nSez)
		{
			int irByteCount;
			if ((uint)_len <= 536870911u)
			{
				irByteCount = _len * 8;
			}
			else
			{
				irByteCount = -1;
			}
			double* ir = (double*)SpecialModuleDSPComponent.kw((uint)irByteCount);
			uint tapsCount = (uint)(_nSez * 6);
			uint tapsByteCount;
			if (tapsCount <= 536870911u)
			{
				tapsByteCount = tapsCount * 8;
			}
			else
			{
				// A tap count too large for 8-byte elements in 32 bits requests uint.MaxValue,
				// matching the -1 used by the int-sized branches.
				tapsByteCount = uint.MaxValue;
			}
			double* taps = (double*)SpecialModuleDSPComponent.kw(tapsByteCount);
			for (int i = 0; i < _len; i++)
			{
				ir[i] = _ir[i];
			}
			for (int i = 0; i < (int)tapsCount; i++)
			{
				taps[i] = _taps[i];
			}
			SpecialModuleDSPComponent.jr(ir, _len, taps, _nSez);
			for (int i = 0; i < _len; i++)
			{
				_ir[i] = ir[i];
			}
			SpecialModuleDSPComponent.kv(ir);
			SpecialModuleDSPComponent.kv(taps);
		}

		/// <summary>
		/// The ir and taps sizes come from the arrays, while nSez reaches it as given, independent
		/// of _taps.Length. The float taps are widened to double before the call, and _ir is
		/// overwritten in place.
		/// </summary>
		public static unsafe void ProcessWithXover_Wrapper(double[] _ir, int nSez, float[] _taps)
		{
			int irLen = _ir.Length;
			int irByteCount;
			if ((uint)irLen <= 536870911u)
			{
				irByteCount = irLen * 8;
			}
			else
			{
				irByteCount = -1;
			}
			double* ir = (double*)SpecialModuleDSPComponent.kw((uint)irByteCount);
			for (int i = 0; i < irLen; i++)
			{
				ir[i] = _ir[i];
			}
			uint tapsCount = (uint)_taps.Length;
			uint tapsByteCount;
			if (tapsCount <= 536870911u)
			{
				tapsByteCount = tapsCount * 8;
			}
			else
			{
				tapsByteCount = uint.MaxValue;
			}
			double* taps = (double*)SpecialModuleDSPComponent.kw(tapsByteCount);
			for (int i = 0; i < _taps.Length; i++)
			{
				taps[i] = _taps[i];
			}
			SpecialModuleDSPComponent.it(ir, irLen, nSez, taps);
			for (int i = 0; i < _ir.Length; i++)
			{
				_ir[i] = ir[i];
			}
			SpecialModuleDSPComponent.kv(taps);
			SpecialModuleDSPComponent.kv(ir);
		}

		public static double ConvertUpmixerAngle_Wrapper(byte _dsp_val)
		{
			// Passes the raw byte to ic and returns its double unchanged; the speed conversion
			// below does the same through id.
			return SpecialModuleDSPComponent.ic(_dsp_val);
		}

		public static double ConvertUpmixerSpeed_Wrapper(byte _dsp_val)
		{
			return SpecialModuleDSPComponent.id(_dsp_val);
		}

		// Function wrappers for USB
		public static uint GetUSBStorageDevices_Wrapper()
		{
			// Returns the uint from ke unchanged.
			return SpecialModuleDSPComponent.ke();
		}

		// Processing chain wrappers
		public static ProcessingChainImpl CreateProcessingChain()
		{
			// Each call builds a new ProcessingChainImpl; the handle is passed to the other
			// ProcessingChain methods and ends with DisposeProcessingChain.
			return new ProcessingChainImpl();
		}

		/// <summary>
		/// DisposeImpl always runs first, then IDisposable.Dispose runs when the type implements
		/// that interface. A null handle is ignored.
		/// </summary>
		public static void DisposeProcessingChain(ProcessingChainImpl handle)
		{
			if (handle != null)
			{
				handle.DisposeImpl();
				if (handle is IDisposable)
				{
					((IDisposable)handle).Dispose();
				}
			}
		}

		/// <summary>
		/// Forwards the graph engine and the input and output module counts to InitAllocVect; like
		/// the other chain methods, it skips a null handle without signalling it.
		/// </summary>
		public static void ProcessingChain_InitAllocVect(GraphEngineMan _graph_engine, ProcessingChainImpl handle, int _nModIn, int _nModOut)
		{
			if (handle != null)
			{
				handle.InitAllocVect(_graph_engine, _nModIn, _nModOut);
			}
		}

		public static void ProcessingChain_Wrapper(ProcessingChainImpl handle, ProcessingChainDataMan _data)
		{
			if (handle != null)
			{
				handle.Processing(_data);
			}
		}

		// Perception processing wrappers
		public static PerceptProcessingImpl CreatePerceptProcessing()
		{
			return new PerceptProcessingImpl();
		}

		/// <summary>
		/// Unlike DisposeProcessingChain, this calls only DisposeImpl and never
		/// IDisposable.Dispose.
		/// </summary>
		public static void DisposePerceptProcessing(PerceptProcessingImpl handle)
		{
			if (handle != null)
			{
				handle.DisposeImpl();
			}
		}

		public static void PerceptProcessing_Wrapper(PerceptProcessingImpl handle, PerceptThreadParamsMan _data)
		{
			if (handle != null)
			{
				handle.Processing(_data);
			}
		}

		/// <summary>
		/// Forwards every result array and both ref arguments to IsProcDone and returns its bool.
		/// The arrays are passed as they are, so the caller allocates them beforehand.
		/// </summary>
		public static bool PerceptProcessing_IsDone(PerceptProcessingImpl handle, ref int err, double[] _AP_forMain, double[] _AP_forLFE, double[] _xover_info, double[] _levelcheck, int[] _alignment, double[] _auto_curve, double[] _iircasc_fgq, ref double graph_offset)
		{
			return handle.IsProcDone(ref err, _AP_forMain, _AP_forLFE, _xover_info, _levelcheck, _alignment, _auto_curve, _iircasc_fgq, ref graph_offset);
		}

		// Design FIR processing wrappers
		public static ProcessingDesignFIRImpl CreateDesignFIRProcessing()
		{
			return new ProcessingDesignFIRImpl();
		}

		public static void DisposeDesignFIRProcessing(ProcessingDesignFIRImpl handle)
		{
			if (handle != null)
			{
				handle.DisposeImpl();
			}
		}

		/// <summary>
		/// Forwards the shape, lengths, frequencies, alpha and sample rate to Processing unchanged;
		/// a null handle does nothing.
		/// </summary>
		public static void DesignFIRProcessing_Wrapper(ProcessingDesignFIRImpl handle, FilterShape _shape, int len, int _max_len, double _freq, double _freq_stop, double _eigen_alpha, int _SampleRate)
		{
			if (handle != null)
			{
				handle.Processing(_shape, len, _max_len, _freq, _freq_stop, _eigen_alpha, _SampleRate);
			}
		}

		/// <summary>
		/// Passes err, decf and len by reference, together with the caller's taps array, to
		/// IsProcDone and returns its bool.
		/// </summary>
		public static bool DesignFIRProcessing_IsDone(ProcessingDesignFIRImpl handle, ref int err, ref int decf, ref int len, float[] taps)
		{
			return handle.IsProcDone(ref err, ref decf, ref len, taps);
		}

		// Filter design wrappers. Each fills taps with second-order sections of six coefficients
		// b0 b1 b2 a0 a1 a2 (a0 = 1) for the sample rate SR given, and never writes past the end
		// of taps: a design needing more sections than taps holds keeps the first ones.

		/// <summary>
		/// Crossover band design. shape LP puts its edge at _freq1 with _slope1 (dB/oct, 6 per
		/// order, up to 48) and _prot1, HP at _freq2 with _slope2 and _prot2 (Butterworth: -3 dB at the edge; Linkwitz: the
		/// Butterworth of half the order squared, -6 dB at the edge; Bessel: -3 dB at the edge);
		/// BP puts the high-pass edge at _freq1 (_slope1, _prot1) and the low-pass edge at _freq2
		/// (_slope2, _prot2); AP is the all-pass the crossover at _freq1 sums to; NO passes the
		/// signal and Mute silences it. _phase_inv negates the first section. _nSez returns the
		/// section count: slope / 12 rounded up per edge, so a 48 + 48 dB band takes 8.
		/// </summary>
		public static void DesignXOVERFilter_Wrapper(FilterShape _shape, double _freq1, XoverProt _prot1, int _slope1, double _freq2, XoverProt _prot2, int _slope2, bool _phase_inv, ref int _nSez, float[] _taps, double _SR)
		{
			double[] sos = new double[_taps.Length];
			_nSez = FilterDesign.Crossover(_shape, _freq1, _prot1, _slope1, _freq2, _prot2, _slope2, _phase_inv, sos, _SR);
			for (int i = 0; i < 6 * _nSez; i++)
			{
				_taps[i] = (float)sos[i];
			}
		}

		/// <summary>
		/// IIR crossover design (LowPass, HighPass, AllPass, band-pass, inactive): the same design
		/// and arguments as DesignXOVERFilter_Wrapper.
		/// </summary>
		public static void DesignIIRFilter_Wrapper(FilterShape _shape, double _freq1, XoverProt _prot1, int _slope1, double _freq2, XoverProt _prot2, int _slope2, bool _phase_inv, ref int _nSez, float[] _taps, double _SR)
		{
			DesignXOVERFilter_Wrapper(_shape, _freq1, _prot1, _slope1, _freq2, _prot2, _slope2, _phase_inv, ref _nSez, _taps, _SR);
		}

		/// <summary>
		/// One section of parametric EQ of _type at _freq into _taps[0..5]: _gain in dB (bells and
		/// shelves), _Q (bells, resonant and band filters, notch, all-passes, VariQ shelves), _ripple
		/// in dB (Chebyshev passes). AllPass_angle takes its phase angle in degrees in _gain.
		/// LinkwitzTransform takes the speaker's resonance and Q in _freq2 and _Q2 and moves them
		/// to _freq and _Q; the other types ignore _freq2 and _Q2. Custom passes the signal.
		/// </summary>
		public static void DesignParametric_Wrapper(EQFilterType _type, double _freq, double _gain, double _Q, double _ripple, double _freq2, double _Q2, double[] _taps, double _SR)
		{
			FilterDesign.Parametric(_type, _freq, _gain, _Q, _ripple, _freq2, _Q2, _taps, _SR);
		}

		/// <summary>
		/// Virtual-bass filters, Butterworth. _taps holds one block of _taps_display.Length / 6
		/// sections per filter: block 0 the loudspeaker filter, a low-pass at _freqlow with
		/// _slopelow that picks the bass the speaker cannot play for the harmonic generator
		/// (_nsez_lspk sections); block 1 the timbre filter, a band-pass from _freqlow (_slopelow)
		/// to _freqhigh (_slopehigh) that shapes the generated harmonics (_nsez_timbr sections).
		/// _taps_display receives the timbre filter.
		/// </summary>
		public static void DesignVBFilter_Wrapper(double _freqlow, int _slopelow, double _freqhigh, int _slopehigh, ref int _nsez_lspk, ref int _nsez_timbr, double[] _taps, double[] _taps_display, double _SR)
		{
			int maxsez = _taps_display.Length / 6;
			double[] lspk = new double[6 * maxsez];
			double[] timbr = new double[6 * maxsez];
			_nsez_lspk = FilterDesign.Edge(lspk, 0, false, _freqlow, XoverProt.Butterworth, _slopelow, _SR);
			_nsez_timbr = FilterDesign.Edge(timbr, 0, true, _freqlow, XoverProt.Butterworth, _slopelow, _SR);
			_nsez_timbr = FilterDesign.Edge(timbr, _nsez_timbr, false, _freqhigh, XoverProt.Butterworth, _slopehigh, _SR);
			Array.Copy(lspk, _taps, Math.Min(lspk.Length, _taps.Length));
			if (_taps.Length >= 2 * timbr.Length)
			{
				Array.Copy(timbr, 0, _taps, timbr.Length, timbr.Length);
			}
			Array.Copy(timbr, _taps_display, timbr.Length);
		}

		/// <summary>
		/// One section for a limiter band's side-chain filter into _taps[0..5]: HP and LP are the
		/// resonant high- and low-pass of quality _Q at _freq, BP the band-pass (0 dB at _freq), AP
		/// the all-pass, Mute silences and any other shape passes the signal.
		/// </summary>
		public static void DesignLimiterBand_Wrapper(FilterShape _shape, double _freq, double _Q, double[] _taps, double _SR)
		{
			EQFilterType type = EQFilterType.Custom;
			if (_shape == FilterShape.HP) type = EQFilterType.ResonantHP;
			else if (_shape == FilterShape.LP) type = EQFilterType.ResonantLP;
			else if (_shape == FilterShape.BP) type = EQFilterType.BandPass_Buttw;
			else if (_shape == FilterShape.AP) type = EQFilterType.AllPass_180;
			FilterDesign.Parametric(type, _freq, 0.0, _Q, 0.0, 0.0, 0.0, _taps, _SR);
			if (_shape == FilterShape.Mute)
			{
				_taps[0] = 0.0;
			}
		}

		/// <summary>
		/// Reads the 8-byte head of a device log entry (little-endian): bytes 0-1 the entry id
		/// (log type in the high byte, event in the low byte) into _id, bytes 2-3 the entry's
		/// value into _value, bytes 4-7 the device time as NTP seconds (since 1900-01-01 UTC)
		/// into pTime.
		/// </summary>
		public static void ParseLogData_Wrapper(byte[] _data, ref int _id, ref int _value, NtpTimeMan pTime)
		{
			_id = BitConverter.ToUInt16(_data, 0);
			_value = BitConverter.ToUInt16(_data, 2);
			DateTime t = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BitConverter.ToUInt32(_data, 4));
			pTime.year = (ushort)t.Year;
			pTime.month = (byte)t.Month;
			pTime.day = (byte)t.Day;
			pTime.hour = (byte)t.Hour;
			pTime.min = (byte)t.Minute;
			pTime.sec = (byte)t.Second;
			pTime.mSec = 0;
		}

		/// <summary>
		/// Does nothing, because the class holds no fields to release.
		/// </summary>
		protected void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Calls Dispose(true) and then GC.SuppressFinalize, so the runtime skips finalization for
		/// this instance.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
