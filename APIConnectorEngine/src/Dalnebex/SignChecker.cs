/*
 * Check validates a DLL in stages, each running only if the one before passed: the file must
 * exist, its signer certificate must be readable, WinVerifyTrust must accept the file, the chain
 * must build with online revocation checks, and the serial number and thumbprint must match fixed
 * values. Every failure surfaces as APIConnectorException, because other exceptions are wrapped in
 * one.
 */
namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorInterfaces.Exceptions;

  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Security.Cryptography.X509Certificates;

  /// <summary>
  /// Code signing check class for DLL's
  /// </summary>
  public static class SignChecker
  {
    public static void Check(string filePath)
    {
      try
      {
        CheckInternal(filePath);
      }
      catch (APIConnectorException)
      {
        // An APIConnectorException from CheckInternal is rethrown unchanged, so its specific
        // message is not wrapped a second time.
        throw;
      }
      catch (System.Exception ex)
      {
        throw new APIConnectorException($"Exception checking signature for '{filePath}'",typeof(SignChecker),ex);
      }
    }

    private static void CheckInternal(string filePath)
    {
      if (!File.Exists(filePath))
      {
        throw new APIConnectorException($"Could not find file '{filePath}'",typeof(SignChecker));
      }

      X509Certificate2 certFromFile;

      try
      {
        // CreateFromSignedFile only extracts the embedded signer certificate. Whether the
        // signature matches the file is checked separately by VerifyFileSignature.
        certFromFile=new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
      }
      catch (System.Exception ex)
      {
        throw new APIConnectorException($"Exception checking certificate for '{filePath}'",typeof(SignChecker),ex);
      }

      if (!VerifyFileSignature(filePath))
      {
        throw new APIConnectorException($"File signature not valid for '{filePath}'",typeof(SignChecker));
      }

      X509Chain chain=new X509Chain();

      // Revocation is checked online for every certificate except the root. Check can therefore
      // block while revocation data is fetched, within the one-minute retrieval timeout.
      chain.ChainPolicy.RevocationFlag=X509RevocationFlag.ExcludeRoot;
      chain.ChainPolicy.RevocationMode=X509RevocationMode.Online;
      chain.ChainPolicy.UrlRetrievalTimeout=new TimeSpan(0,1,0);
      chain.ChainPolicy.VerificationFlags=X509VerificationFlags.NoFlag;

      // With NoFlag nothing is ignored, so any chain error makes Build return false.
      bool chainOk=chain.Build(certFromFile);

      if (!chainOk)
      {
        throw new APIConnectorException($"Certificate chain not valid for '{filePath}'",typeof(SignChecker));
      }

      const string validSerial="01E3F264644AFA3B103EA74726886633";

      // The comparison is ordinal, so the constant must use the same uppercase hex form that
      // SerialNumber returns; the thumbprint check below works the same way.
      if (certFromFile.SerialNumber != validSerial)
      {
        throw new APIConnectorException($"Certificate serial number not valid for '{filePath}'",typeof(SignChecker));
      }

      const string validThumbprint="E67B209B036CB580C9C2B2AA166EE2FCE0D3ED13";

      if (certFromFile.Thumbprint != validThumbprint)
      {
        throw new APIConnectorException($"Certificate thumbprint not valid for '{filePath}'",typeof(SignChecker));
      }
    }

    /// <summary>
    /// Both structs are marshalled by field position to native WinTrust structures, so field order
    /// and sequential layout must not change. cbStruct carries the marshalled size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustFileInfo
    {
      public uint cbStruct;
      public IntPtr pcwszFilePath;
      public IntPtr hFile;
      public IntPtr pgKnownSubject;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustData
    {
      public uint cbStruct;
      public IntPtr pPolicyCallbackData;
      public IntPtr pSIPClientData;
      public uint dwUIChoice;
      public uint fdwRevocationChecks;
      public uint dwUnionChoice;
      public IntPtr pFile;
      public uint dwStateAction;
      public IntPtr hWVTStateData;
      public IntPtr pwszURLReference;
      public uint dwProvFlags;
      public uint dwUIContext;
      public IntPtr pSignatureSettings;
    }

    /// <summary>
    /// A return value of 0 means the file's signature was accepted; any other value means it was
    /// not.
    /// </summary>
    [DllImport("wintrust.dll",ExactSpelling=true,SetLastError=false)]
    private static extern int WinVerifyTrust(IntPtr hwnd,ref Guid pgActionID,ref WinTrustData pWVTData);

    // Verifies the Authenticode signature, including the file hash, of the given file.
    private static bool VerifyFileSignature(string filePath)
    {
      Guid action=new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
      // Both unmanaged blocks are freed in the finally block, even if WinVerifyTrust throws.
      IntPtr path=Marshal.StringToHGlobalUni(filePath);
      IntPtr pFile=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
      try
      {
        WinTrustFileInfo fileInfo=new WinTrustFileInfo{cbStruct=(uint)Marshal.SizeOf(typeof(WinTrustFileInfo)),pcwszFilePath=path};
        // fDeleteOld is false because pFile points to freshly allocated memory that holds no
        // previous structure.
        Marshal.StructureToPtr(fileInfo,pFile,false);
        // data points to pFile, which in turn points to path. Both blocks must stay allocated
        // until the call returns, and the finally block only runs after that.
        WinTrustData data=new WinTrustData{cbStruct=(uint)Marshal.SizeOf(typeof(WinTrustData)),dwUIChoice=2,dwUnionChoice=1,pFile=pFile};
        return WinVerifyTrust(IntPtr.Zero,ref action,ref data)==0;
      }
      finally
      {
        Marshal.FreeHGlobal(pFile);
        Marshal.FreeHGlobal(path);
      }
    }
  }
}
