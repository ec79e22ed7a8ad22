/*
 * Covers sign-in and sign-out on the host's session: password and token logins, what a failed
 * login leaves behind, remembering a permanent login, and signing out. Each test calls SignIn or
 * SignOut and inspects the completion arguments, whose Session holds the resulting state.
 */
using System;
using Xunit;

namespace Caldevan.Tests
{
    public class SessionTests : HostTest
    {
        [Fact]
        public void SignInWithPasswordFillsTheSession()
        {
            var e = this.SignIn(c => c.LoginAsync("anna", "alpine", false));

            Assert.Null(e.Error);
            Assert.Same(this.Core.CurrentSession, e.Session);
            Assert.True(e.Session.IsAuthenticated);
            // A successful password login sets a non-empty token, along with the account's
            // identifier, display name and IPTV flag.
            Assert.NotEqual(Guid.Empty, e.Session.Token);
            Assert.Equal("1001", e.Session.Identifier);
            Assert.Equal("Anna Meier", e.Session.Name);
            Assert.True(e.Session.HasIPTV);
        }

        [Fact]
        public void WrongPasswordLeavesTheSessionSignedOut()
        {
            this.SignIn(c => c.LoginAsync("anna", "alpine", false));
            // Signing in first shows that a failed second login clears an already filled session.
            var e = this.SignIn(c => c.LoginAsync("anna", "wrong", false));

            Assert.NotNull(e.Error);
            Assert.False(e.Session.IsAuthenticated);
            Assert.Equal(Guid.Empty, e.Session.Token);
            Assert.Null(e.Session.Name);
        }

        [Fact]
        public void SignInWithTokenIsNamedByMSISDN()
        {
            // Token login takes a phone number and a code; the session name becomes that number
            // with a leading plus, and this account has no IPTV.
            var e = this.SignIn(c => c.LoginWithTokenAsync("41791110003", "731902", false));

            Assert.Null(e.Error);
            Assert.Equal("+41791110003", e.Session.Name);
            Assert.False(e.Session.HasIPTV);
        }

        [Fact]
        public void PermanentSignInIsRememberedUntilSignOut()
        {
            this.SignIn(c => c.LoginAsync("anna", "alpine", true));
            // LoginAsync without arguments reuses the last permanent login.
            Assert.Equal("Anna Meier", this.SignIn(c => c.LoginAsync()).Session.Name);

            this.SignIn(c => c.LoginWithTokenAsync("41791110003", "731902", true));
            // A later permanent token login replaces the earlier password login as the remembered
            // one.
            Assert.Equal("+41791110003", this.SignIn(c => c.LoginAsync()).Session.Name);

            this.SignOut();
            // After SignOut nothing is remembered, so the argument-less login fails and the
            // session stays unauthenticated.
            var e = this.SignIn(c => c.LoginAsync());
            Assert.NotNull(e.Error);
            Assert.False(e.Session.IsAuthenticated);
        }

        [Fact]
        public void SignOutResetsTheSession()
        {
            this.SignIn(c => c.LoginAsync("anna", "alpine", false));
            var e = this.SignOut();

            Assert.Null(e.Error);
            Assert.False(e.Session.IsAuthenticated);
            Assert.False(e.Session.HasIPTV);
            Assert.False(e.Session.HasLiveTV);
            Assert.Equal(Guid.Empty, e.Session.Token);
        }

        [Fact]
        public void SignOutBeforeSignInCompletes()
        {
            // Signing out without any prior sign-in completes without error and leaves the session
            // unauthenticated.
            var e = this.SignOut();

            Assert.Null(e.Error);
            Assert.False(e.Session.IsAuthenticated);
        }
    }
}
