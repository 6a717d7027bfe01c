/*
 * Keeps the signed-in session for the mobile app: it holds the bearer token and the login
 * response, and it mirrors them into platform secure storage. Login posts credentials, keeps the
 * returned token and user in memory, persists both, and sets them as the shared HttpClient's
 * default Authorization header. InitializeAsync reloads that state from storage once, and callers
 * such as the category client run it before reading the token. Logout clears memory, the header
 * and storage, and resets the init flag so the next InitializeAsync reads storage again.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using munificence.Shared.Dtos;

namespace munificence.MoblieApp.Services;

public class AuthService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<AuthService> _logger;

    private const string TokenStorageKey = "auth_token";
    private const string UserStorageKey = "auth_user";

    /// <summary>
    /// A null or empty token means signed out; IsAuthenticated checks only this field, not
    /// _currentUser.
    /// </summary>
    private string? _token;
    private LoginResponseDto? _currentUser;
    /// <summary>
    /// Set only after a load attempt, so repeated InitializeAsync calls skip storage until
    /// LogoutAsync clears the flag.
    /// </summary>
    private bool _isInitialized;

    public AuthService(HttpClient httpClient, ILogger<AuthService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public bool IsAuthenticated => !string.IsNullOrEmpty(_token);

    public LoginResponseDto? CurrentUser => _currentUser;

    /// <summary>
    /// With no user loaded, the organization falls back to 0 and the currency to "EUR".
    /// </summary>
    public int OrganizationId => _currentUser?.OrganizationId ?? 0;
    public string OrganizationCurrency => _currentUser?.OrganizationCurrency ?? "EUR";


    public async Task InitializeAsync()
    {
        if (_isInitialized)
            return;

        try
        {
            // The loader catches and logs its own storage and JSON errors, so the flag below still
            // becomes true after a failed load, and later calls do not retry.
            await LoadTokenFromStorageAsync();
            _isInitialized = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing AuthService");
        }
    }

    /// <summary>
    /// Returns true only for a success status whose body has a non-empty Token. A success with an
    /// empty token returns false without a log entry, and an exception is logged and also gives
    /// false.
    /// </summary>
    public async Task<bool> LoginAsync(string email, string password)
    {
        try
        {
            var request = new LoginRequestDto
            {
                Email = email,
                Password = password
            };

            _logger.LogInformation("Attempting login for email: {Email}", email);

            var response = await _httpClient.PostAsJsonAsync("/api/auth/login", request);

            if (response.IsSuccessStatusCode)
            {
                var loginResponse = await response.Content.ReadFromJsonAsync<LoginResponseDto>();

                if (loginResponse != null && !string.IsNullOrEmpty(loginResponse.Token))
                {
                    _token = loginResponse.Token;
                    _currentUser = loginResponse;

                    // Save token and user to secure storage
                    await SaveTokenToStorageAsync(_token);
                    // Storage failures are only logged inside these helpers, so the in-memory
                    // session and the header below are still set when persisting fails.
                    await SaveUserToStorageAsync(_currentUser);

                    // Set authorization header for future requests
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", _token);

                    _logger.LogInformation("Login successful for user: {Email}", email);
                    return true;
                }
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                _logger.LogWarning("Login failed: {StatusCode} - {Error}", response.StatusCode, error);
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during login");
            return false;
        }
    }

    /// <summary>
    /// Gives the same neutral message on success, whether or not the address is known. A failure
    /// status gets a retry message, and an exception gets a connection message.
    /// </summary>
    public async Task<(bool Success, string Message)> ForgotPasswordAsync(string email)
    {
        try
        {
            var request = new ForgotPasswordRequestDto { Email = email };

            _logger.LogInformation("Requesting password reset for email: {Email}", email);

            var response = await _httpClient.PostAsJsonAsync("/api/auth/forgot-password", request);

            if (response.IsSuccessStatusCode)
            {
                _logger.LogInformation("Password reset request successful for: {Email}", email);
                return (true, "If an account with that email exists, a password reset link has been sent.");
            }

            var error = await response.Content.ReadAsStringAsync();
            _logger.LogWarning("Password reset request failed: {StatusCode} - {Error}", response.StatusCode, error);
            return (false, "Unable to process your request. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during forgot password request");
            return (false, "Unable to connect to the server. Please check your internet connection.");
        }
    }

    public async Task LogoutAsync()
    {
        _token = null;
        _currentUser = null;
        _httpClient.DefaultRequestHeaders.Authorization = null;
        // Resetting the flag makes the next InitializeAsync read storage again; because storage is
        // cleared below, it finds no token and the user stays signed out.
        _isInitialized = false;

        // Clear token and user from secure storage
        await ClearTokenFromStorageAsync();

        _logger.LogInformation("User logged out");
    }

    public async Task<(bool Success, string Message)> RequestAccountRemovalAsync()
    {
        try
        {
            // Ensure the token is loaded before making the request
            await InitializeAsync();

            if (!IsAuthenticated)
            {
                return (false, "You are not logged in.");
            }

            _logger.LogInformation("Requesting account removal");

            // The request has no body; the server finds the account from the bearer token alone.
            var response = await _httpClient.PostAsync("/api/auth/request-account-removal", null);

            if (response.IsSuccessStatusCode)
            {
                _logger.LogInformation("Account removal request sent successfully");
                return (true, "Your account removal request has been sent to your administrator.");
            }

            var error = await response.Content.ReadAsStringAsync();
            _logger.LogWarning("Account removal request failed: {StatusCode} - {Error}", response.StatusCode, error);
            return (false, "Failed to send account removal request. Please try again.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during account removal request");
            return (false, "Unable to connect to the server. Please check your internet connection.");
        }
    }

    public string? GetToken()
    {
        return _token;
    }

    #region Token Persistence

    private async Task SaveTokenToStorageAsync(string token)
    {
        try
        {
            await SecureStorage.SetAsync(TokenStorageKey, token);
            _logger.LogDebug("Token saved to secure storage");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to save token to storage");
        }
    }

    private async Task SaveUserToStorageAsync(LoginResponseDto user)
    {
        try
        {
            var json = JsonSerializer.Serialize(user);
            await SecureStorage.SetAsync(UserStorageKey, json);
            _logger.LogDebug("User data saved to secure storage");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to save user data to storage");
        }
    }

    /// <summary>
    /// Reads the user only when a token exists. If the stored user JSON fails to parse, the token
    /// and header are already set, so the user counts as authenticated with a null CurrentUser and
    /// organization 0.
    /// </summary>
    private async Task LoadTokenFromStorageAsync()
    {
        try
        {
            var token = await SecureStorage.GetAsync(TokenStorageKey);
            if (!string.IsNullOrEmpty(token))
            {
                _token = token;
                _httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", _token);

                // Also load user data
                var userJson = await SecureStorage.GetAsync(UserStorageKey);
                if (!string.IsNullOrEmpty(userJson))
                {
                    _currentUser = JsonSerializer.Deserialize<LoginResponseDto>(userJson);
                }

                _logger.LogInformation("Token and user data loaded from secure storage");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load token from storage");
        }
    }

    /// <summary>
    /// SecureStorage.Remove runs synchronously here, and the method returns a completed task so
    /// LogoutAsync can await it.
    /// </summary>
    private Task ClearTokenFromStorageAsync()
    {
        try
        {
            SecureStorage.Remove(TokenStorageKey);
            SecureStorage.Remove(UserStorageKey);
            _logger.LogDebug("Token and user data cleared from secure storage");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to clear token from storage");
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets only the in-memory token and the header. It does not write to storage or change
    /// CurrentUser, so the token is lost on restart and the organization values stay as they were.
    /// </summary>
    public void SetToken(string token)
    {
        _token = token;
        _httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", _token);
    }

    #endregion
}
