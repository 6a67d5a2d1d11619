using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace ObveVel.libDecryptLibraryNet
{

/// <summary>
/// Base class for crypted files
/// </summary>
public class CryptBase
{

[DllImport("libDecryptLibrary64.dll", EntryPoint="Init", CallingConvention=CallingConvention.StdCall)]
static extern int Base64Init(byte[] config);

[DllImport("libDecryptLibrary.dll", EntryPoint="Init", CallingConvention=CallingConvention.StdCall)]
static extern int Base32Init(byte[] config);


protected CryptBase()
  {
  }


/// <summary>
/// Convert a C# string to a C string
/// </summary>
/// <param name="s"> C# string</param>
/// <returns> C string</returns>

protected byte[] string2char(string s)
{
byte[]	o,
	z;

  // Characters outside ASCII become '?', and a zero byte is added so the native side gets a C
  // string.
  o = System.Text.Encoding.ASCII.GetBytes(s);
  z = new byte[o.Length + 1];
  o.CopyTo(z,0);
  z[o.Length] = 0;
  return z;
}


/// <summary>
/// Init the library
/// </summary>
/// <param name="config"> the config parameters</param>

public void Init(string config)
{
byte[] bconfig = string2char(config);

  // The process bitness chooses the native library: the 64-bit DLL when pointers are 8 bytes, the
  // 32-bit one otherwise.
  if(IntPtr.Size == 8)
    Base64Init(bconfig);
  else
    Base32Init(bconfig);
}

}


/// <summary>
/// Decrypt a block of data, for example crypted structure data in IR files
/// </summary>

public class DecodeBlock : CryptBase
{
private string _filename;
private bool _is_encrypted;
private int _crypt_handle;
private int _err = AF_NOT_OPENED;
private string _err_text = "";
private long _partsAllowed;


/// <summary>
/// AF_OK and AF_UNKNOWN are both 0, so an unchecked state counts as OK wherever _err is compared.
/// </summary>
const int AF_OK = 0;			// access file is ok
const int AF_UNKNOWN = 0;	// access file was not checked yet
const int AF_LICENSED = 1;	// licensed file
const int AF_CORRUPT_ACCESSFILE = 2;	// corrupt access file
const int AF_ERR = 3;		// some error
const int AF_INVALID_HOST = 4;	// wrong host
const int AF_INVALID_PROCESS = 5;	// wrong process
const int AF_EXPIRED = 6;		// access file expired
const int AF_NOT_OPENED = 7;	// access file not opened yet

// section, main section
public const string S_SPECTRUM = "TrainingSpectra.SpectrumIntensitiesNistBaseline";
// section, structure datagroup
public const string S_STRUCTURE = "Structure.Structure";
// section, property datagroup
public const string S_PROPERTY = "Properties.Value:";



#region DLL import functions

[DllImport("libDecryptLibrary64.dll", EntryPoint="Check4Decryption", CallingConvention=CallingConvention.StdCall)]
static extern int Base64Check4Decryption(byte[] filename, ref int cryptHandle, ref int days, ref long partsAllowed);

[DllImport("libDecryptLibrary64.dll", EntryPoint="DecryptBuffer2", CallingConvention=CallingConvention.StdCall)]
static extern int Base64DecryptBuffer2(byte[] buffer, int dataLength, byte[] section, int id, int cryptHandle);

[DllImport("libDecryptLibrary64.dll", EntryPoint="FinishDecryption", CallingConvention=CallingConvention.StdCall)]
static extern void Base64FinishDecryption(int cryptHandle);

[DllImport("libDecryptLibrary64.dll", EntryPoint="GetError", CallingConvention=CallingConvention.StdCall)]
static extern void Base64GetError(byte[] text, int length);


[DllImport("libDecryptLibrary.dll", EntryPoint="Check4Decryption", CallingConvention=CallingConvention.StdCall)]
static extern int Base32Check4Decryption(byte[] filename, ref int cryptHandle, ref int days, ref long partsAllowed);

[DllImport("libDecryptLibrary.dll", EntryPoint="DecryptBuffer2", CallingConvention=CallingConvention.StdCall)]
static extern int Base32DecryptBuffer2(byte[] buffer, int dataLength, byte[] section, int id, int cryptHandle);

[DllImport("libDecryptLibrary.dll", EntryPoint="FinishDecryption", CallingConvention=CallingConvention.StdCall)]
static extern void Base32FinishDecryption(int cryptHandle);

[DllImport("libDecryptLibrary.dll", EntryPoint="GetError", CallingConvention=CallingConvention.StdCall)]
static extern void Base32GetError(byte[] text, int length);

#endregion


/// <summary>
/// Constructor
/// </summary>

public DecodeBlock()
  {
  }


/// <summary>
/// Open a file
/// </summary>
/// <param name="filename"> Filename</param>
/// <returns> true if the file is accessible</returns>

public bool Open(string filename)
{
bool retval = false;

  _filename = filename;
  Check4Decryption();
  
  // access file ok or not an encrypted file
  if(_err == AF_OK)
    retval = true;
  else
    _filename = null;
  
  return retval;
}


/// <summary>
/// Close the file
/// </summary>
	
public void Close()
{
  _filename = null;
  _err = AF_NOT_OPENED;
  _err_text = "";
  // _is_encrypted is still set here, so the native handle is freed even though the state was reset
  // above.
  FinishDecryption();
}


/// <summary>
///		Is the DecodeBlcok open?
/// </summary>

public bool IsOpen { get { if((_err == AF_OK) && _filename != null) return true; else return false; } }
		

/// <summary>
///		Is the DecodeBlock encrypted?
/// </summary>

public bool IsEncrypted { get { return _is_encrypted; } }


/// <summary>
/// Return the current error (or why the file is not accessible)
/// </summary>

public string Error
{
	get 
	{ 
	string msg;
		switch(_err)
		{
		case AF_CORRUPT_ACCESSFILE:
			msg = "corrupt access file";
			break;
		case AF_ERR:
			msg = "err: " + _err_text;
			break;
		case AF_EXPIRED:
			msg = "access file expired";
			break;
		case AF_INVALID_HOST:
			msg = "invalid host";
			break;
		case AF_INVALID_PROCESS:
			msg = "invalid process";
			break;
		case AF_NOT_OPENED:
			msg = "not opened";
			break;
		default:
			msg = "ok";
			break;
		}
		return msg;
	}
}


/// <summary>
/// Get the number of copies of the Sources
/// </summary>

public long PartsAllowed
{
	get 
	{
	  // 0 is returned when no licensed or plain file is open, and -1 when the file is plain.
	  if(_err == AF_OK)
	    return _is_encrypted ? _partsAllowed : -1;
	  else
	    return 0;
	}
}


/// <summary>
/// Check whether the file is encrypted
/// </summary>

void Check4Decryption()
{
int days = 0,
    retcode = AF_OK;
byte[] fn;

  fn = string2char(_filename);
        
  if(IntPtr.Size == 8)
    retcode = Base64Check4Decryption(fn, ref _crypt_handle, ref days, ref _partsAllowed);
  else
    retcode = Base32Check4Decryption(fn, ref _crypt_handle, ref days, ref _partsAllowed);
  // The error is cleared before the return code is checked, so an earlier failure does not stay in
  // effect.
  _err = AF_OK;
  _err_text = "";
  
  // No error
  if(retcode == AF_OK)
    {
    _is_encrypted = false;
    _crypt_handle = 0;
    }
  else 
    // File was licensed to manipulate
    if(retcode == AF_LICENSED)
      _is_encrypted = true;
  else
    {
    _err = retcode;
  
    // Only AF_ERR carries text from the native library; the other codes have fixed messages in
    // Error.
    if(retcode == AF_ERR)
      {
      byte[] text;
      int i=0;
      
      text = new byte[256];
      if(IntPtr.Size == 8)
        Base64GetError(text, 256);
      else
        Base32GetError(text, 256);
      text[255] = 0;
      while(text[i] != 0) i++;
      // Unlike ReadLibrary, this text is always decoded with Encoding.Default.
      _err_text = System.Text.Encoding.Default.GetString(text, 0, i);
      }
    _is_encrypted = false;
    _crypt_handle = 0;
    }
}


/// <summary>
/// Decode a buffer (for example crypted data groups)
/// </summary>
/// <param name="buffer"> buffer to decode</param>
/// <param name="section"> section string</param>
/// <param name="id"> numeric id string</param>

public void Decode(byte[] buffer, string section, int id)
{
  // Plain files and closed blocks leave the buffer unchanged; the buffer is decrypted in place.
  if(_err == AF_OK && buffer != null && _is_encrypted)
    {
    byte[] sec = null;

    // A null section is passed to the native call as a null pointer.
    if(section != null)
      sec = string2char(section);
    if(IntPtr.Size == 8)    
      Base64DecryptBuffer2(buffer, buffer.Length, sec, id, _crypt_handle);
    else
      Base32DecryptBuffer2(buffer, buffer.Length, sec, id, _crypt_handle);
    }
}


/// <summary>
/// finish decryption and free all memory
/// </summary>

void FinishDecryption()
{
  if(_is_encrypted)
    {    
    if(IntPtr.Size == 8)    
      Base64FinishDecryption(_crypt_handle);
    else
      Base32FinishDecryption(_crypt_handle);
    _crypt_handle = 0;
    _is_encrypted = false;
    _filename = null;
    }
}

}


/// <summary>
/// Read library with access to encrypted files
/// </summary>
/// <seealso cref="CryptBase"/>

public class ReadLibrary : CryptBase
{
// The FileStream that is used to read the data.
FileStream			_file;
// "Filename" property.
string				_filename;
// "Length" property.
long				_length;
bool				_is_encrypted;
int				_crypt_handle;
int				_err;
string				_err_text = "";
System.Text.Encoding		_file_encoding = Encoding.Default;
CultureInfo			_file_culture = System.Globalization.CultureInfo.CurrentCulture;
bool				_file_is_little_endian = BitConverter.IsLittleEndian;
int				_bytes_pro_char = 1;
bool				_eat_white = true;

long				_partsAllowed;

int				_buffer_size = 4096;
int				_current_buffer_size = 4096;

// The buffer used to store data read from the file.  Buffering reduces the
// number of times the file is actually read in calls to Read().
byte[]				_buffer;

// The current position in the buffer.
int				_buffer_position;

// The number of valid bytes in the buffer.
int				_buffer_length;

// The file position of the beginning of the buffer.
long				_file_position_of_buffer_begin;

const int AF_UNKNOWN = 0;	// access file was not checked yet
const int AF_LICENSED = 1;	// licensed file
const int AF_CORRUPT_ACCESSFILE = 2;	// corrupt access file
const int AF_ERR = 3;		// some error
const int AF_INVALID_HOST = 4;	// wrong host
const int AF_INVALID_PROCESS = 5;	// wrong process
const int AF_EXPIRED = 6;		// access file expired

#region DLL import functions

[DllImport("libDecryptLibrary64.dll", EntryPoint="Check4Decryption", CallingConvention=CallingConvention.StdCall)]
static extern int Base64Check4Decryption(byte[] filename, ref int cryptHandle, ref int days, ref long partsAllowed);

[DllImport("libDecryptLibrary64.dll", EntryPoint="DecryptBuffer", CallingConvention=CallingConvention.StdCall)]
static extern int Base64DecryptBuffer(byte[] buffer, int bufferOffset, int dataLength, long fileOffsetAtBufferOffset, int cryptHandle);

[DllImport("libDecryptLibrary64.dll", EntryPoint="FinishDecryption", CallingConvention=CallingConvention.StdCall)]
static extern void Base64FinishDecryption(int cryptHandle);

[DllImport("libDecryptLibrary64.dll", EntryPoint="GetError", CallingConvention=CallingConvention.StdCall)]
static extern void Base64GetError(byte[] text, int length);

[DllImport("libDecryptLibrary.dll", EntryPoint="Check4Decryption", CallingConvention=CallingConvention.StdCall)]
static extern int Base32Check4Decryption(byte[] filename, ref int cryptHandle, ref int days, ref long partsAllowed);

[DllImport("libDecryptLibrary.dll", EntryPoint="DecryptBuffer", CallingConvention=CallingConvention.StdCall)]
static extern int Base32DecryptBuffer(byte[] buffer, int bufferOffset, int dataLength, long fileOffsetAtBufferOffset, int cryptHandle);

[DllImport("libDecryptLibrary.dll", EntryPoint="FinishDecryption", CallingConvention=CallingConvention.StdCall)]
static extern void Base32FinishDecryption(int cryptHandle);

[DllImport("libDecryptLibrary.dll", EntryPoint="GetError", CallingConvention=CallingConvention.StdCall)]
static extern void Base32GetError(byte[] text, int length);

#endregion


/// <summary>
/// Init the buffers
/// </summary>

void InitBuffer()
{
  _buffer_position = 0;
  _buffer_length = 0;

  if(_file != null)
    _file_position_of_buffer_begin = _file.Position;
  else
    _file_position_of_buffer_begin = 0;

  // A changed size drops the old array, so AllocBuffer makes a new one of that size before the
  // next read.
  if(_current_buffer_size != _buffer_size)
    {
    if(_buffer != null)    
      _buffer = null;
    _current_buffer_size = _buffer_size;
    }
}


/// <summary>
/// Alloc the buffers
/// </summary>

void AllocBuffer()
{
  if(_buffer == null)
    {
    _buffer = new byte[_current_buffer_size];

    _buffer_position = 0;
    _buffer_length = 0;
    if(_file != null)
      _file_position_of_buffer_begin = _file.Position;
    else
      _file_position_of_buffer_begin = 0;    
    }
}


/// <summary>
/// Return (or set) the next read buffer size
/// </summary>

public int BufferSize
{
  get 
    { 
    return _current_buffer_size;
    }
  set
    {
    // The buffer size is kept between 256 bytes and 1 MiB. It takes effect only at the next
    // InitBuffer, so an open file keeps its current buffer.
    if(value < 256)
      _buffer_size = 256;
    else
      if(value > 1048576)
        _buffer_size = 1048576;
      else
        _buffer_size = value;

    if(_buffer_size != _current_buffer_size && !IsOpen)
      InitBuffer();
    }
}


/// <summary>
/// Read if necessary from the file, ensures the requested bytes are present in the buffer.  Fills as much of the buffer as possible.  Returns the number of valid bytes left in the buffer.  If 0 is returned, it's likely that EOF is reached.
/// </summary>
/// <returns> the length of the buffer</returns>

int ReadBuffer()
{
return ReadBuffer(0, false);
}

int ReadBuffer(int length)
{
return ReadBuffer(length, false);
}

int ReadBuffer(int length, bool needed)
{
int	request,
	count = 0,
	additional;

  request = length;
  request = (request > _current_buffer_size ? _current_buffer_size : request);
  
  if(request > 0)
    {
    // The request is cut to the bytes left in the file after the current position, so a read near
    // the end never asks for more than the file holds. Example: length 1000, position 990, request
    // 4 becomes 10 - 0 = 10 only if fewer than 4 are left, otherwise stays 4.
    if(_length - _file_position_of_buffer_begin - _buffer_position < request)
      request = (int)(_length - _file_position_of_buffer_begin) - _buffer_position;
    else
      {
      if(_length - _file_position_of_buffer_begin - _buffer_position < request)
        request = (int)(_length - _file_position_of_buffer_begin) - _buffer_position;
      // If the requested bytes are not all in the buffer, a whole buffer is read instead, so later
      // small reads can be served from memory.
      if(request > _buffer_length - _buffer_position)
        {
        request = _current_buffer_size;
        if(_length - _file_position_of_buffer_begin - _buffer_position < request)
          request = (int)(_length - _file_position_of_buffer_begin) - _buffer_position;
        }
      }
    additional = request - (_buffer_length - _buffer_position);
    }
  else
    {
    // With no length given, the buffer is refilled only when it is fully used, and then by one
    // whole buffer or the rest of the file.
    if(_buffer_length - _buffer_position < 1)
      {
      request = _current_buffer_size;
      if(_length - _file_position_of_buffer_begin - _buffer_position < request)
        request = (int)(_length - _file_position_of_buffer_begin) - _buffer_position;
      }
    additional = request - (_buffer_length - _buffer_position);
    }

  // additional is the number of bytes still missing after the unread bytes are counted; zero or
  // less means the buffer already holds enough and nothing is read.
  if(additional > 0)
    {
    // Alloc a new buffer
    AllocBuffer();

    // Move all the old bytes to the beginning of the new buffer.
    Array.Copy(_buffer, _buffer_position, _buffer, 0, _buffer_length - _buffer_position);
    _buffer_length -= _buffer_position;
    _file_position_of_buffer_begin += _buffer_position;
    _buffer_position = 0;

    // Fill the rest of the buffer.  This is potentially one large File.Read action, or several smaller ones if the read actions completes the file set.
    if(_file == null)
      throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
    count = _file.Read(_buffer, _buffer_length, additional);
    // Only the freshly read bytes are decrypted. Bytes moved to the front of the buffer are
    // already plain text and must not be decrypted twice.
    DecryptBuffer(_buffer_length, count);
  
    _buffer_length += count;

    // Verify the number of bytes we expected to get were read (could happen if an EOF is reached).
    if(needed)
      if(count < additional)
        throw new IOException("reading past end of crypted file: " + _filename);
    }

  // The return value counts all unread bytes in the buffer, which can be more than the requested
  // length.
  return _buffer_length - _buffer_position;
}


/// <summary>
/// Get or set the file encoding
/// </summary>

public System.Text.Encoding FileEncoding
{
    get { return _file_encoding; }
    set
      {
      _file_encoding = value;
      
      _bytes_pro_char = 1;
      // Every multi-byte encoding is treated as two bytes per character, which fits UTF-16;
      // variable-width encodings such as UTF-8 are not handled character by character.
      if(!_file_encoding.IsSingleByte)
        _bytes_pro_char = 2;
      }
}


/// <summary>
/// Get or set the file culture
/// </summary>

public System.Globalization.CultureInfo FileCulture
{
    get { return _file_culture; }
    set
      {
      _file_culture = value;
      }
}


/// <summary>
/// Yes, if the file is little endian
/// </summary>

public bool FileIsLittleEndian
{
    get { return _file_is_little_endian; }
    set
      {
      _file_is_little_endian = value;
      }
}


/// <summary>
/// Yes to eat white spaces
/// </summary>

public bool EatWhite
{
    get { return _eat_white; }
    set
      {
      _eat_white = value;
      }
}


/// <summary>
/// Swap bytes if necessary
/// </summary>
/// <param name="length"> the length of the data</param>

void SwapBytes(int length)
{
int i;
byte b;

  // Bytes are swapped only while both ends are inside the valid part of the buffer, so a short
  // value at the end of the file is never swapped with stale bytes.
  for(i=0; i<length/2 && (_buffer_position+length-i-1)<_buffer_length; i++)
    {
    b = _buffer[_buffer_position+i];
    _buffer[_buffer_position+i] = _buffer[_buffer_position+length-i-1];
    _buffer[_buffer_position+length-i-1] = b;
    }
}


/// <summary>
/// Constructor
/// </summary>

public ReadLibrary() : base()
  {
  if(!_file_encoding.IsSingleByte)
    _bytes_pro_char = 2;
  }


/// <summary>
/// Open a file
/// </summary>
/// <param name="filename"> Filename</param>
/// <returns> true if the file is accessible</returns>

public bool Open(string filename)
{
bool retval = false;

  // Close runs first, so the handle and stream of a file that was open before are freed before
  // they are overwritten.
  Close();
  _filename = filename;
  Check4Decryption();
  
  // access file ok or not an encrypted file
  if(_err == 0)
    {
    _file = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.Read);
    _length = _file.Length;
    InitBuffer();
    retval = true;
    }
  
  return retval;
}


/// <summary>
/// Close the file
/// </summary>
	
public void Close()
{
  _filename = null;
  if(_file != null)
    _file.Close();
  _file = null;
  _length = 0;
  _err = 0;
  _err_text = "";
  FinishDecryption();
  // Resetting the buffer here also applies a buffer size set while the file was open.
  InitBuffer();
}


/// <summary>
///		Is the reader open?
/// </summary>

public bool IsOpen
{
    get 
    { 
    if(_file != null)
      return true;
    else 
      return false; 
    }
}
		

/// <summary>
///		Is the file encrypted?
/// </summary>

public bool IsEncrypted
{
    get
    {
    return _is_encrypted;
    }
}


/// <summary>
/// Get the number of copies of the Sources
/// </summary>

public long PartsAllowed
{
	get 
	{
	  // -1 means the file is not encrypted, so no count of allowed parts applies.
	  return _is_encrypted ? _partsAllowed : -1;
	}
}


/// <summary>
/// Return the current error (or why a file is not readable)
/// </summary>

public string Error
{
	get 
	{ 
	string msg;
		switch(_err)
		{
		case AF_CORRUPT_ACCESSFILE:
			msg = "corrupt access file";
			break;
		case AF_ERR:
			msg = _err_text;
			break;
		case AF_EXPIRED:
			msg = "access file expired";
			break;
		case AF_INVALID_HOST:
			msg = "invalid host";
			break;
		case AF_INVALID_PROCESS:
			msg = "invalid process";
			break;
		default:
			msg = "ok";
			break;
		}
		return msg;
	}
}


/// <summary>
/// Return a short error message
/// </summary>

public string ShortError
{
	get 
	{ 
	string msg;
		switch(_err)
		{
		case AF_CORRUPT_ACCESSFILE:
		case AF_INVALID_HOST:
		case AF_INVALID_PROCESS:
			msg = "invalid access file";
			break;
		case AF_ERR:
			msg = "problem";
			break;
		case AF_EXPIRED:
			msg = "expired";
			break;
		default:
			msg = "ok";
			break;
		}
		return msg;
	}
}


/// <summary>
/// Set the position in the stream.  On error, the position of the stream pointer remains unchanged.
/// </summary>
/// <param name="offset"> the new position in the stream, in bytes</param>
/// <param name="origin"> the origin of the new position</param>
/// <returns> the new position in the stream</returns>

public long Seek(long offset, System.IO.SeekOrigin origin)
{
	if(_file != null)
	{
	  // Compute the absolute position in the file.
	  long position = offset;
	  switch (origin)
	    {
	    case SeekOrigin.Current:
	      position = _file_position_of_buffer_begin + _buffer_position + offset;
	      break;
	    case SeekOrigin.End:
	      position = _length + offset;
	      break;
	    }
  
	  // Verify the position is between 0 and _length.
	  long tempBufferLocation = position - _file_position_of_buffer_begin;
	  // The target counts as inside the buffer only when it falls within the buffer's valid bytes.
	  if(tempBufferLocation >= 0 && tempBufferLocation < _buffer_length && _buffer != null)
	    // The new buffer location is still within the file.
	    _buffer_position = (int)tempBufferLocation;
	  else
	    {
	    // The current buffer is not usable, so seek and read until we are at the new position.
	    if(origin == SeekOrigin.Current)
	      _file.Seek(_file_position_of_buffer_begin + _buffer_position + offset - _file.Position, origin);
	    else
	      _file.Seek(offset, origin);

	    // The buffer is reset to the new stream position and refilled, so the bytes there are read
	    // and decrypted against the correct file offset.
	    InitBuffer();
	    ReadBuffer();
	    }

	  return position;
	}
	else
	  throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
}


/// <summary>
/// Get or set the current position in the file.
/// </summary>

public long Position
{
    get 
    {
	    if(_file != null)
	      return _file_position_of_buffer_begin + _buffer_position;
	    else
	      throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
    }
    set
    {
	    if(_file != null)
	    {
	      long tempBufferLocation = value - _file_position_of_buffer_begin;
	      // Like Seek, a target inside the current buffer only moves the buffer position.
	      // Otherwise the buffer is reset and is filled by the next read.
	      if(tempBufferLocation >= 0 && tempBufferLocation < _buffer_length)
	        _buffer_position = (int)tempBufferLocation;
	      else
	        {
	        _file.Position = value;
	        InitBuffer();
	        }
	    }
	    else
	      throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
    }
}


/// <summary>
/// Get the Length of the file.
/// </summary>

public long Length
{
    get 
    {
	    if(_file != null)
	      return _length;
	    else
	      throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
    }
}


public bool EOF
{
	get
	{
	    if(_file != null)
	      return (_file_position_of_buffer_begin + _buffer_position >= _length);
	    else
	      throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
	}
}


bool NextCharIsWhite
{
get
{
int len = _bytes_pro_char;

  // At the end of the data only one byte may be left for a two-byte character; the length is cut
  // to 1 so GetString does not read past the valid bytes.
  if((_buffer_position + len) > _buffer_length)
    len--;
  if(char.IsWhiteSpace(_file_encoding.GetString(_buffer, _buffer_position, len)[0]))
    return true;
  else
    return false;
}
}


bool NextCharIs(char c)
{
int len = _bytes_pro_char;

  if((_buffer_position + len) > _buffer_length)
    len--;
  if(_file_encoding.GetString(_buffer, _buffer_position, len)[0] == c)
    return true;
  else
    return false;
}


public char ReadChar()
{
char val = '\0';

  ReadBuffer(_bytes_pro_char);
  if((_buffer_position + _bytes_pro_char) <= _buffer_length)
    {
    val = _file_encoding.GetString(_buffer, _buffer_position, _bytes_pro_char)[0];
    _buffer_position += _bytes_pro_char;
    }
  else
    throw new IOException("reading past end of crypted file: " + _filename);
		
  return val;
}


/// <summary>
/// Read the next keyword of the file. Skips any input white space characters until the end of line.
/// </summary>
/// <returns> a string containing the file's next keyword</returns>

public string ReadWord()
{
int begin = 0, count=0;
string val = "";

  while(true)
    {
    if(EOF)
      break;

    // A two-byte character that has only one byte left means the file is cut off; that odd byte is
    // skipped so EOF becomes true and the loop ends.
    if(ReadBuffer(_bytes_pro_char) < _bytes_pro_char)
      {
      // bad file format
      if(_bytes_pro_char == 2 && _buffer_position == (_buffer_length-1))
        _buffer_position++;
      break;
      }

    // Found a non-whitespace character.
    if(!NextCharIsWhite)
      break;

    // While at whitespace, move to the next character in buffer.
    _buffer_position += _bytes_pro_char;
    }

  // Make sure at least one character is in the buffer.
  ReadBuffer(_bytes_pro_char);
    
  // Verify that the next character position is not at the end of the file.
  if(EOF)
    if(_eat_white)
      throw new IOException("reading past end of crypted file: " + _filename);
    else
      return val;

  // Mark our current position in the array, for use with Encoding.GetString().
  begin = _buffer_position;

  // Loop until we reach end of file or a whitespace character.
  while(!EOF && !NextCharIsWhite)
    {
    _buffer_position += _bytes_pro_char;
    count += _bytes_pro_char;
    // count is capped to the valid bytes so GetString never reads past _buffer_length.
    if((begin + count) > _buffer_length)
      count = _buffer_length - begin;

    // See if we've hit the end of the buffer, as we need to call ReadBuffer before checking EOF again.
    if(_buffer_position >= _buffer_length)
      {
      val += _file_encoding.GetString(_buffer, begin, count);

        // Update the file position.
      ReadBuffer(_current_buffer_size);

        // Reset our begin mark to the beginning of the buffer.
      begin = _buffer_position;
      count = 0;
      }
    }
      
  // If there is data left in the buffer, convert it to a string.
  if(count > 0)
    val += _file_encoding.GetString(_buffer, begin, count);

  if(_eat_white)
    {
    // Eat the remaining whitespace.
    while(true)
      {
      if(EOF)
        break;

      if(ReadBuffer(_bytes_pro_char) < _bytes_pro_char)
        {
        // bad file format
        if(_bytes_pro_char == 2 && _buffer_position == (_buffer_length-1))
          _buffer_position++;
        break;
        }

      // Found a non-whitespace character.
      if(!NextCharIsWhite)
        break;

      _buffer_position += _bytes_pro_char;
      }
    }

  return val;
}


/// <summary>
/// Read characters until the next line break.  Skips any input white space at start until first non-white space character.  Also eats the line-break at the end.
/// </summary>
/// <returns> a string containing the next line in the file</returns>

public string ReadLine()
{
int begin = 0,
    count = 0;
string val = "";
bool lb = false;

  // Fill the buffer, just to make sure we have stuff in it.
  ReadBuffer(3*_bytes_pro_char);

  // Mark our current position in the array, for use with Encoding.GetString().
  begin = _buffer_position;

  // Loop until we reach end of file or a line break.
  
  // check for string length = 0: line consists only of <cr><lf>
  
  while(!EOF && !NextCharIs('\n'))
    {
    // A carriage return is not counted, so it never ends up in the text; text collected before it
    // is stored at once, because begin and count have to cover one unbroken range.
    if(!NextCharIs('\r'))
      count += _bytes_pro_char;		// only count if not <cr><lf>
    else
      {
      if(count > 0)
        lb = true;	// store the collected text
      }
        
    _buffer_position += _bytes_pro_char;
    if((begin + count) > _buffer_length)
      count = _buffer_length - begin;

    // See if we've hit the end of the buffer, as we need to call ReadBuffer before checking EOF again.
    if(lb || _buffer_position >= _buffer_length)
      {
      val += _file_encoding.GetString(_buffer, begin, count);
      if(_buffer_position >= _buffer_length)
        ReadBuffer(_current_buffer_size);

        // Reset our begin mark to the beginning of the buffer.
      begin = _buffer_position;
      count = 0;
      lb = false;
      }
    }
      
  // If there is nothing and no text in val, assume we're at the end of the file.
  if(EOF && count == 0 && val.Length == 0)
    throw new IOException("reading past end of crypted file: " + _filename);
  
  // Eat the line break.
  if(!EOF)
    _buffer_position += _bytes_pro_char;

  // If there is data left in the buffer, convert it to a string.
  if(count > 0)
    val += _file_encoding.GetString(_buffer, begin, count);

  return val;
}


/// <summary>
/// Read characters until the next NULL. Skips any input white space at start until first non-white space character.  Also eats the NULL at the end.
/// </summary>
/// <returns> a string containing the next NULL-terminated string in the file</returns>

public string ReadString()
{
int begin = 0,
     count = 0;
string val = "";
bool lb = false;

  // Fill the buffer, just to make sure we have stuff in it.
  ReadBuffer(3*_bytes_pro_char);

  // Mark our current position in the array, for use with Encoding.GetString().
  begin = _buffer_position;

  // Loop until we reach end of file or NULL.
  
  // check for string length = 0: NULLs consecutively
  
  while(!EOF && !NextCharIs('\0'))
    {
    // As in ReadLine, carriage returns are dropped from the text, and the text before one is
    // stored first.
    if(!NextCharIs('\r'))
      count += _bytes_pro_char;		// only count if not <cr>
    else
      {
      if(count > 0)
        lb = true;	// store the collected text
      }
        
    _buffer_position += _bytes_pro_char;
    if((begin + count) > _buffer_length)
      count = _buffer_length - begin;

    // See if we've hit the end of the buffer, as we need to call ReadBuffer before checking EOF again.
    if(lb || _buffer_position >= _buffer_length)
      {
      val += _file_encoding.GetString(_buffer, begin, count);
      if(_buffer_position >= _buffer_length)
        ReadBuffer(_current_buffer_size);

      // Reset our begin mark to the beginning of the buffer.
      begin = _buffer_position;
      count = 0;
      lb = false;
      }
    }
      
  // If there is nothing and no text in val, assume we're at the end of the file.
  if(EOF && count == 0 && val.Length == 0)
    throw new IOException("reading past end of crypted file: " + _filename);
    
  // Eat the NULL.
  if(!EOF)
    _buffer_position += _bytes_pro_char;
  
  // If there is data left in the buffer, convert it to a string.
  if(count > 0)
    val += _file_encoding.GetString(_buffer, begin, count);

  return val;
}


public int GetBinary(byte[] bytes, int length)
{
return GetBinary(bytes, 0, length);
}

public int GetBinary(byte[] bytes, int offset, int length)
{
int nread = 0,
    additional;

  if(_file != null)
    {
    while(!EOF && nread < length)
      {
      // Each turn copies as many bytes as the buffer holds, at most one buffer size, until length
      // bytes are read or the file ends; the result can be shorter than length.
      additional = ReadBuffer(length - nread);
      if(additional <= 0)
        break;

      if(length < (nread + additional))
        additional = (length - nread);

      // Copy data from the buffer to the byte array.
      Array.Copy(_buffer, _buffer_position, bytes, nread + offset, additional);
      nread += additional;
      _buffer_position += additional;
      }
    return nread;
    }
  else
    throw new ObjectDisposedException(GetType().FullName, "crypted file not open");
}


/// <summary>
/// Read the next integer word from the file.
/// </summary>
/// <returns> the integer</returns>

public int ReadInt()
{
string s;

  s = ReadWord();
  // The word is parsed with the file culture, not the current thread culture, so decimal and group
  // signs follow the file.
  return int.Parse(s, _file_culture.NumberFormat);
}

public int ReadInt(int length)
{
string s;

  s = ReadString(length);
  return int.Parse(s, _file_culture.NumberFormat);
}

public int ReadIntB16()
{
short value;

  ReadBuffer(2);
  if((_buffer_length - _buffer_position) > 1)
    {
    // The bytes are swapped in place, read, and swapped back, so the buffer still holds the file's
    // bytes if the same position is read again.
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(2);
    value = System.BitConverter.ToInt16(_buffer, _buffer_position);
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(2);
    _buffer_position += 2;
    return value;
    }
  else
    throw new IOException("reading past end of crypted file: " + _filename);
}

public int ReadIntB32()
{
int value;

  ReadBuffer(4);
  if((_buffer_length - _buffer_position) > 3)
    {
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(4);
    value = System.BitConverter.ToInt32(_buffer, _buffer_position);
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(4);
    _buffer_position += 4;
    return value;
    }
  else
    throw new IOException("reading past end of crypted file: " + _filename);
}

public long ReadIntB64()
{
long value;

  ReadBuffer(8);
  if((_buffer_length - _buffer_position) > 7)
    {
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(8);
    value = System.BitConverter.ToInt64(_buffer, _buffer_position);
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(8);
    _buffer_position += 8;
    return value;
    }
  else
    throw new IOException("reading past end of crypted file: " + _filename);
}


/// <summary>
/// Read the next double value from the file.
/// </summary>
/// <returns> the double</returns>

public double ReadDouble()
{
string s;

  s = ReadWord();
  return double.Parse(s, _file_culture.NumberFormat);
}

public double ReadDouble(int length)
{
string s;

  s = ReadString(length);
  return double.Parse(s, _file_culture.NumberFormat);
}

public unsafe double ReadDoubleB32()
{
uint	intv;
float	value;

  ReadBuffer(4);
  if((_buffer_length - _buffer_position) > 3)
    {
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(4);
    // The bytes are put together in little-endian order by hand and then read again as a float, so
    // the result does not depend on BitConverter; the swap above has already put a file of the
    // other byte order into this order.
    intv = (uint)_buffer[_buffer_position] | (uint)_buffer[_buffer_position+1] << 8 | (uint)_buffer[_buffer_position+2] << 16 | (uint)_buffer[_buffer_position+3] << 24;
    // The float bits are copied unchanged, and the float is widened to double when returned.
    value = *(float*)(&intv);    
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(4);
    _buffer_position += 4;
    return value;
    }
  else
    throw new IOException("reading past end of crypted file: " + _filename);
}

public double ReadDoubleB64()
{
double value;

  ReadBuffer(8);
  if((_buffer_length - _buffer_position) > 7)
    {
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(8);
    value = System.BitConverter.ToDouble(_buffer, _buffer_position);
    if(_file_is_little_endian != System.BitConverter.IsLittleEndian)
      SwapBytes(8);
    _buffer_position += 8;
    return value;
    }
  else
    throw new IOException("reading past end of crypted file: " + _filename);
}


/// <summary>
/// Reads a string of wanted Length
/// </summary>
/// <param name="length"> the length of the string to be read</param>
/// <returns>  string</returns>

public string ReadString(int length)
{
byte[] buffer;
int nread;
int count = 0;
string s="";

   // length counts characters, so the byte count is doubled for two-byte encodings.
   buffer = new byte[length*_bytes_pro_char];
   // Stops at EOF, so a string cut short by the end of the file is returned without an exception.
   while(!EOF && count < (length*_bytes_pro_char))
   {
     // The buffer is filled from its start each time, and only the nread bytes of that turn are
     // decoded.
     nread = GetBinary(buffer, (length*_bytes_pro_char)-count);
     s += _file_encoding.GetString(buffer, 0, nread);
     count += nread;
   }
    buffer = null;

   return s;
}


#region Decryption

/// <summary>
/// Check whether the file is encrypted
/// </summary>

void Check4Decryption()
{
int days = 0,
    retcode = 0;
byte[] fn,
       bfn;

  // Here the filename is encoded with Encoding.Default and ended with a zero byte, as the native
  // library expects.
  fn = System.Text.Encoding.Default.GetBytes(_filename);
  bfn = new byte[fn.Length + 1];
  fn.CopyTo(bfn, 0);
  bfn[fn.Length] = 0;
  if(IntPtr.Size == 8)
    retcode = Base64Check4Decryption(bfn, ref _crypt_handle, ref days, ref _partsAllowed);
  else
    retcode = Base32Check4Decryption(bfn, ref _crypt_handle, ref days, ref _partsAllowed);
  _err = 0;
  _err_text = "";
  
  // No error
  if(retcode == 0)
    {
    _is_encrypted = false;
    _crypt_handle = 0;
    return;
    }

  // File was licensed to manipulate
  if(retcode == AF_LICENSED)
    {
    _is_encrypted = true;
    return;
    }
  
  _err = retcode;
  
  if(retcode == AF_ERR)
    {
    byte[] text;
    int i=0;
      
    text = new byte[256];
    if(IntPtr.Size == 8)
      Base64GetError(text, 256);
    else
      Base32GetError(text, 256);
    // The last byte is set to zero so the search for the end stops inside the 256-byte array even
    // if the native text fills it.
    text[255] = 0;
    while(text[i] != 0) i++;
    _err_text = _file_encoding.GetString(text, 0, i);
    }
  
  _is_encrypted = false;
  _crypt_handle = 0;
}


/// <summary>
/// Decode a buffer (for example crypted data groups)
/// </summary>
/// <param name="istart"> offset of the data in the buffer</param>
/// <param name="ilength"> size of the data</param>

void DecryptBuffer(int istart, int ilength)
{
  if(_is_encrypted)
    {
    // The file offset passed is that of the first new byte, so the native side can decrypt data
    // that was read in pieces and at any position; decrypting before _buffer_length grows keeps
    // every byte in the buffer already decrypted.
    if(IntPtr.Size == 8)
      Base64DecryptBuffer(_buffer, istart, ilength, _file_position_of_buffer_begin + istart, _crypt_handle);
    else
      Base32DecryptBuffer(_buffer, istart, ilength, _file_position_of_buffer_begin + istart, _crypt_handle);
    }
}


/// <summary>
/// finish decryption and free all memory
/// </summary>

void FinishDecryption()
{

  // The handle is released only for encrypted files, because only then was a handle kept.
  if(_is_encrypted)
    {
    if(IntPtr.Size == 8)
      Base64FinishDecryption(_crypt_handle);
    else
      Base32FinishDecryption(_crypt_handle);
    _crypt_handle = 0;
    _is_encrypted = false;
    }
}

#endregion

}


}
