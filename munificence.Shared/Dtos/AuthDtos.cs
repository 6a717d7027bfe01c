namespace munificence.Shared.Dtos;

/// <summary>
/// Credentials sent to sign in
/// </summary>
public class LoginRequestDto
{
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

/// <summary>
/// The session token and the signed-in user's organisation
/// </summary>
public class LoginResponseDto
{
    public string Token { get; set; } = string.Empty;
    public int OrganizationId { get; set; }
    public string OrganizationCurrency { get; set; } = string.Empty;
}

/// <summary>
/// Asks for a password reset link for this address
/// </summary>
public class ForgotPasswordRequestDto
{
    public string Email { get; set; } = string.Empty;
}
