// Stand-in for the Thirdweb wallet sign-in SDK (Thirdweb, Thirdweb.Unity). No sign-in service is
// reached: a wallet's address is computed from what it is given, and connecting before Initialize fails.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Thirdweb
{
    public enum AuthProvider { Google, Apple }
    public enum WalletProvider { InAppWallet }

    public interface IThirdwebWallet
    {
        Task<string> GetAddress();
    }

    public class InAppWalletOptions
    {
        public readonly AuthProvider AuthProvider;
        public InAppWalletOptions(AuthProvider authprovider) { AuthProvider = authprovider; }
    }

    public class SmartWalletOptions
    {
        public SmartWalletOptions(bool sponsorGas) { }
    }

    public class WalletOptions
    {
        public readonly WalletProvider Provider;
        public readonly int ChainId;
        public readonly InAppWalletOptions InAppWalletOptions;

        public WalletOptions(WalletProvider provider, int chainId, InAppWalletOptions inAppWalletOptions = null)
        {
            Provider = provider;
            ChainId = chainId;
            InAppWalletOptions = inAppWalletOptions;
        }
    }

    internal class Wallet : IThirdwebWallet
    {
        private readonly string address;

        public Wallet(string seed)
        {
            address = "0x" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed))).Substring(0, 40).ToLowerInvariant();
        }

        public Task<string> GetAddress() => Task.FromResult(address);
    }
}

namespace Thirdweb.Unity
{
    public class ThirdwebManager : MonoBehaviour
    {
        public static ThirdwebManager Instance { get; private set; }
        private bool initialized;

        private void Awake()
        {
            Instance = this;
        }

        public void Initialize() { initialized = true; }

        public Task<IThirdwebWallet> ConnectWallet(WalletOptions walletOptions)
        {
            if (!initialized) throw new InvalidOperationException("ThirdwebManager is not initialized.");
            return Task.FromResult<IThirdwebWallet>(new Wallet($"{walletOptions.Provider}:{walletOptions.InAppWalletOptions?.AuthProvider}:{walletOptions.ChainId}"));
        }

        public async Task<IThirdwebWallet> UpgradeToSmartWallet(IThirdwebWallet personalWallet, int chainId, SmartWalletOptions smartWalletOptions)
        {
            return new Wallet($"smart:{await personalWallet.GetAddress()}:{chainId}");
        }
    }
}
