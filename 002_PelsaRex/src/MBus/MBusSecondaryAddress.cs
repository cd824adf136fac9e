using System;

using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{	
	/// <summary>
	/// Descrizione di riepilogo per MBusSecondaryAddress.
	/// </summary>
	public class MBusSecondaryAddress
	{
		/// <summary>
		/// Costrutture per la classe
		/// </summary>
		public MBusSecondaryAddress()
		{
		}

		
		/// <summary>
		/// Costruttore di oggetti MBusSecondaryAddress
		/// </summary>
		/// <param name="stream">array di byte nel formato MBUs (LSB di ident, MSB di ident, LSB di manufac, version,type)</param>
		public MBusSecondaryAddress(Byte [] stream)
		{
			_sectionIdentificationNumber=(UInt32)(((UInt32)stream[0]&0xFF)|((UInt32)stream[1]&0xFF)<<8|((UInt32)stream[2]&0xFF)<<16|((UInt32)stream[3]&0xFF)<<24);
			_sectionManufacturer=(UInt16)(((UInt16)stream[4]&0xFF)|((UInt16)stream[5]&0xFF)<<8);
			_sectionVersion=(Byte)stream[6];
			_sectionDeviceType=(Byte)stream[7];			
		}
		/// <summary>
		/// Costruttore di oggetti MBusSecondaryAddress
		/// </summary>
		/// <param name="stream">Stringa che rappresesnta un indirizzo secondario nel formato MBus (testo di 16 caratteri decimali: MSB ident, MSB manufact, 2 cifre version, 2 cifre type)</param>
		public MBusSecondaryAddress(String stream)
		{
			_sectionIdentificationNumber=(UInt32)(((Byte)((Byte)Byte.Parse(stream.Substring(7,1),System.Globalization.NumberStyles.HexNumber)|(Byte)(Byte.Parse(stream.Substring(6,1),System.Globalization.NumberStyles.HexNumber)<<4))&0xFF)|
				                        (UInt32)(((Byte)((Byte)Byte.Parse(stream.Substring(5,1),System.Globalization.NumberStyles.HexNumber)|(Byte)(Byte.Parse(stream.Substring(4,1),System.Globalization.NumberStyles.HexNumber)<<4))&0xFF)<<8)|
										(UInt32)(((Byte)((Byte)Byte.Parse(stream.Substring(3,1),System.Globalization.NumberStyles.HexNumber)|(Byte)(Byte.Parse(stream.Substring(2,1),System.Globalization.NumberStyles.HexNumber)<<4))&0xFF)<<16)|
										(UInt32)(((Byte)((Byte)Byte.Parse(stream.Substring(1,1),System.Globalization.NumberStyles.HexNumber)|(Byte)(Byte.Parse(stream.Substring(0,1),System.Globalization.NumberStyles.HexNumber)<<4))&0xFF)<<24));
			_sectionManufacturer=(UInt16)((UInt16)((Byte)((Byte)((Byte)Byte.Parse(stream.Substring(11,1),System.Globalization.NumberStyles.HexNumber)|(Byte)(Byte.Parse(stream.Substring(10,1),System.Globalization.NumberStyles.HexNumber)<<4))&0xFF)|
				                                                               (UInt16)(((Byte)((Byte)Byte.Parse(stream.Substring(9,1),System.Globalization.NumberStyles.HexNumber)|(Byte)(Byte.Parse(stream.Substring(8,1),System.Globalization.NumberStyles.HexNumber)<<4))&0xFF)<<8)));    
			_sectionVersion=(Byte)Byte.Parse(stream.Substring(12,2),System.Globalization.NumberStyles.HexNumber);
			_sectionDeviceType=(Byte)Byte.Parse(stream.Substring(14,2),System.Globalization.NumberStyles.HexNumber);
		}
		/// <summary>
        /// Permette di convertire un MBusSecondaryAddress in un array di 8 byte
        /// </summary>
		/// <returns>array di 8 byte nel formato MBus</returns>
		public Byte [] ConvertToArray()
		{
			Byte [] vettore=new Byte[8];
			vettore[0]=(Byte )(_sectionIdentificationNumber);
			vettore[1]=(Byte )(_sectionIdentificationNumber>>8);
			vettore[2]=(Byte )(_sectionIdentificationNumber>>16);
			vettore[3]=(Byte )(_sectionIdentificationNumber>>24);
			vettore[4]=(Byte )(_sectionManufacturer);
			vettore[5]=(Byte )(_sectionManufacturer>>8);
			vettore[6]=_sectionVersion;
			vettore[7]=_sectionDeviceType;
			return vettore;
		}

		/// <summary>
		/// Verifica se l'indirizzo secondario contiene wildcard
		/// </summary>
		/// <returns>Se l'indirizzo secondario contiene alemno una wildcard torna true</returns>
		public Boolean IsWildcardSecondaryAddress()
		{
			Byte lsbNibble;
			Byte msbNibble;
			Int32 index=0;
			Byte [] vettore=this.ConvertToArray();

			for (index=0;index <4;index++)
			{
				lsbNibble =(Byte )((Byte )(vettore[3-index] & (Byte)0x0F));
				msbNibble =(Byte )((Byte )((vettore[3-index] & (Byte)0xF0)>>4));
				if (msbNibble==0xF)
						return true;
				if (lsbNibble==(Byte)0xF)
						return true;
			}

			return false;
		}

		/// <summary>
		/// Forza un solo wildcard        
		/// </summary>
		public void ResetSingleWildcardSecondaryAddress()
		{
			Byte lowNibble;
			Byte highNibble;
			Int32 index=0;
			Byte [] vettore=this.ConvertToArray();

			for (index=0;index <4;index++)
			{
				lowNibble =(Byte )((Byte )(vettore[3-index] & (Byte)0x0F));
				highNibble =(Byte )((Byte )((vettore[3-index] & (Byte)0xF0)>>4));
				if ((highNibble==0xF) && ( lowNibble==0xF))
				{
						highNibble=9;				
						vettore[3-index]=((Byte)((Byte)(lowNibble & (Byte)0x0F)|(Byte)((Byte)(highNibble &(Byte)(0x0F))<<4)));
						break;
				}
				if ((highNibble==0x00) && ( lowNibble==0xF))
				{
					lowNibble=9;				
					vettore[3-index]=((Byte)((Byte)(lowNibble & (Byte)0x0F)|(Byte)((Byte)(highNibble &(Byte)(0x0F))<<4)));
					break;
				}
				
			}
			this._sectionIdentificationNumber=(UInt32)(((UInt32)vettore[0]&0xFF)|((UInt32)vettore[1]&0xFF)<<8|((UInt32)vettore[2]&0xFF)<<16|((UInt32)vettore[3]&0xFF)<<24);
			this._sectionManufacturer=(UInt16)(((UInt16)vettore[4]&0xFF)|((UInt16)vettore[5]&0xFF)<<8);
			this._sectionVersion=(Byte)vettore[6];
			this._sectionDeviceType=(Byte)vettore[7];		
		
		}

		/// <summary>
		/// Decrementa di 1 il valore del SectionIdentificationNumber
		/// </summary>
		/// <param name="replaceLowValueWithWidlcard">True se va messo wildcard in corrispondenza del vlore piu' basso nei nibble di iddentificativo</param>
		/// <param name="useLsbWildcardWhenMsbZero">True se in corrispondenza di uno zero va messo wildcard</param>
		/// <returns>True se e' stato possibile decrementare l'identificativo, false se e' gia' al minimo</returns>
		public bool DecrementIdentificationNumber(bool replaceLowValueWithWidlcard,bool useLsbWildcardWhenMsbZero)
		{
			Byte lowNibble;
			Byte highNibble;
			Int32 index=0;
			Byte [] vettore=this.ConvertToArray();

			for (index=0;index <4;index++)
			{
				lowNibble =(Byte )((Byte )(vettore[index] & (Byte)0x0F));
				highNibble =(Byte )((Byte )((vettore[index] & (Byte)0xF0)>>4));
				if ((lowNibble!=0xF) && ( lowNibble!=0))
				{
						lowNibble--;				
						vettore[index]=((Byte)((Byte)(lowNibble & (Byte)0x0F)|(Byte)((Byte)(highNibble &(Byte)(0x0F))<<4)));
						break;
				}
				
				if ((highNibble!=0xF) && ( highNibble!=0))
				{	
					highNibble--;
					if ((useLsbWildcardWhenMsbZero) && (lowNibble==0))
						lowNibble=0xF;
					vettore[index]=((Byte)((Byte)(lowNibble & (Byte)0x0F)|(Byte)((Byte)(highNibble &(Byte)(0x0F))<<4)));
					break;
				}
			}
			
			//Il campo non e' stato modificato, post a intervervento di wildcard, quidi e' gia' al minimo;
			if (index==4)
				return false;

			this._sectionIdentificationNumber=(UInt32)(((UInt32)vettore[0]&0xFF)|((UInt32)vettore[1]&0xFF)<<8|((UInt32)vettore[2]&0xFF)<<16|((UInt32)vettore[3]&0xFF)<<24);
			this._sectionManufacturer=(UInt16)(((UInt16)vettore[4]&0xFF)|((UInt16)vettore[5]&0xFF)<<8);
			this._sectionVersion=(Byte)vettore[6];
			this._sectionDeviceType=(Byte)vettore[7];

			return true;
		}

		/// <summary>
		/// Restituisce un indirizzo secondaro in formato stringa
		/// </summary>
		public override string ToString()
		{
			String serialNumber=String.Empty;

			 Byte [] vettore=this.ConvertToArray();
				 
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[3]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[3]&(Byte)(0x0F))));

			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[2]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[2]&(Byte)(0x0F))));
				 
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[1]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[1]&(Byte)(0x0F))));

			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[0]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[0]&(Byte)(0x0F))));

			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[5]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[5]&(Byte)(0x0F))));
				 
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[4]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[4]&(Byte)(0x0F))));
				 
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[6]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[6]&(Byte)(0x0F))));
				 
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)((vettore[7]&(Byte)(0xF0))>>4)));
			serialNumber+=StringConverter.HexDigit2String((Byte)((Byte)(vettore[7]&(Byte)(0x0F))));
			return serialNumber;
		}


		/// <summary>
		/// Identification number del device, serial number
		/// </summary>
		public UInt32 SectionIdentificationNumber
		{
			get
			{
				return _sectionIdentificationNumber;
			}
			set
			{
				_sectionIdentificationNumber=value;
			}
		}

		/// <summary>
		/// Manufacturer code
		/// </summary>
		public UInt16 SectionManufacturer
		{
			get
			{
				return _sectionManufacturer;
			}
			set
			{
				_sectionManufacturer=value;
			}
		}

		/// <summary>
		/// version del device
		/// </summary>
		public Byte SectionVersion
		{
			get
			{
				return _sectionVersion;
			}
			set
			{
				_sectionVersion=value;
			}
		}
		/// <summary>
		/// Device type
		/// </summary>
		public Byte SectionDeviceType
		{
			get
			{
				return _sectionDeviceType;
			}
			set
			{
				_sectionDeviceType=value;
			}
		}

		#region Attributi
		private UInt32				_sectionIdentificationNumber;
		private UInt16				_sectionManufacturer;
		private Byte				_sectionVersion;
		private Byte				_sectionDeviceType;
		#endregion
	}
}
