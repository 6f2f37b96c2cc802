[Messages]
WelcomeLabel1=Hi
